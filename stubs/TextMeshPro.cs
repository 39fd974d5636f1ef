// Stand-in for TextMesh Pro's TextMeshPro component: it holds the text and colour that src/ sets.
using UnityEngine;

namespace TMPro {
	public class TextMeshPro : Component {
		public string text;
		public Color color = new Color(1, 1, 1);
		public void SetText(string text) { this.text = text; }
	}
}
