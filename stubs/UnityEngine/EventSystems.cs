// Stand-in for the engine's UnityEngine.EventSystems: the pointer handler interfaces, PointerEventData and UIBehaviour.
// The host sends the pointer events (Host.PointerDown/PointerUp). A stand-in.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public bool eligibleForClick { get; set; }
    }

    public class UIBehaviour : MonoBehaviour
    {
    }
}
