// Stand-in for the Unity engine's text mesh generation (UnityEngine.UI.Text): no font is read.
// Every character but a line break gets one quad, half the font size wide and the font size high,
// laid out in lines of the font size by the text's alignment inside its rect. The quad's corners
// come upper left, upper right, lower right, lower left, as Unity's text vertices do.

namespace UnityEngine.UI
{
    internal static class TextLayout
    {
        public static void Fill(Text text, VertexHelper vh)
        {
            vh.Clear();
            var area = text.rectTransform.rect;
            float size = text.fontSize, advance = size / 2f;
            var lines = text.text.Split('\n');
            var anchor = (int)text.alignment;
            var height = lines.Length * size;
            var top = anchor < 3 ? area.yMax : anchor < 6 ? area.center.y + height / 2f : area.yMin + height;
            foreach (var line in lines)
            {
                var width = line.Length * advance;
                var x = anchor % 3 == 0 ? area.xMin : anchor % 3 == 1 ? area.center.x - width / 2f : area.xMax - width;
                foreach (var _ in line)
                {
                    var start = vh.currentVertCount;
                    vh.AddVert(new Vector3(x, top), text.color, new Vector2(0, 1));
                    vh.AddVert(new Vector3(x + advance, top), text.color, new Vector2(1, 1));
                    vh.AddVert(new Vector3(x + advance, top - size), text.color, new Vector2(1, 0));
                    vh.AddVert(new Vector3(x, top - size), text.color, new Vector2(0, 0));
                    vh.AddTriangle(start, start + 1, start + 2);
                    vh.AddTriangle(start + 2, start + 3, start);
                    x += advance;
                }
                top -= size;
            }
        }
    }
}
