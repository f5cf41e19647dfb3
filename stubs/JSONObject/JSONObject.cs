// JSONObject: replacement handing the parsing and writing on to System.Text.Json.
using System.Text.Json.Nodes;

public class JSONObject
{
    private readonly JsonNode node;

    public JSONObject()
    {
        node = new JsonObject();
    }

    public JSONObject(string json)
    {
        node = JsonNode.Parse(json);
    }

    private JSONObject(JsonNode node)
    {
        this.node = node;
    }

    public JSONObject this[string name] { get { return GetField(name); } }

    /// <summary>
    /// These throw when the node holds another kind of value, while in JSONObject they are plain
    /// fields read without checks.
    /// </summary>
    public string str { get { return node.GetValue<string>(); } }
    public bool b { get { return node.GetValue<bool>(); } }
    public long i { get { return node.GetValue<long>(); } }

    public bool HasField(string name)
    {
        return node is JsonObject obj && obj.ContainsKey(name);
    }

    public JSONObject GetField(string name)
    {
        JsonNode field = HasField(name) ? node[name] : null;
        return field == null ? null : new JSONObject(field);
    }

    public void AddField(string name, string value) { node[name] = value; }
    public void AddField(string name, bool value) { node[name] = value; }
    public void AddField(string name, int value) { node[name] = value; }
    public void AddField(string name, JSONObject value) { node[name] = value.node.DeepClone(); }

    public override string ToString()
    {
        return node.ToJsonString();
    }
}
