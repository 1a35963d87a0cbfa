// Stand-in for TextMesh Pro's UI text (TMPro package, not available here): keeps its text and colour.
namespace TMPro {
    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic {
        public virtual string text { get; set; } = "";
    }
    public class TextMeshProUGUI : TMP_Text { }
}
