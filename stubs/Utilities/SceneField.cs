// Utilities.SceneField: replacement. A scene reference kept as its name and path.
using System;

namespace Utilities
{
    [Serializable]
    public class SceneField
    {
        public string sceneName;
        public string pathName;

        public SceneField()
        {
        }

        public SceneField(string sceneName, string pathName)
        {
            this.sceneName = sceneName;
            this.pathName = pathName;
        }

        public string SceneName { get { return sceneName; } }
        public string PathName { get { return pathName; } }
    }
}
