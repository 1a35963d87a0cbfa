// Stand-in for Unity's asset types TextAsset and Sprite (Unity engine, not available here): plain data.
namespace UnityEngine {
    public class TextAsset : Object {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }
    public sealed class Sprite : Object { }
}
