/*
 * Draws a mesh that covers a given size in an outside colour and shows a rounded rectangle inside
 * it. The rectangle's rounded corners and fill come from a generated circle texture. Set stores
 * the geometry, supplies a sprite and rebuilds the mesh. OnPopulateMesh builds a 6x6 vertex grid
 * whose UVs stretch the texture's edge, corner quarters and centre over matching cells.
 * SetMeshToQuad switches the mesh to a single flat-coloured quad of the given size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Tutorial
{
    public class SlicedImageInQuad: Image
    {
        private Vector2 size;
        private int cornerSize;
        private Rect rect;
        private bool clearMesh;
        private Color vertexColor;

        protected override void Awake()
        {
            base.Awake();
            // With raycastTarget off, this graphic never catches pointer events, so input reaches
            // the UI behind it.
            raycastTarget = false;
        }

        public void Set(Vector2 size, string spritePath, int cornerSize, int outlineSize, Rect rect, Color colorOutside, Color colorInside, Color colorOutline)
        {
            clearMesh = false;
            this.size = size;
            this.cornerSize = cornerSize;
            this.rect = rect;
            // A path loads a sprite only while none is set; otherwise a circle texture is
            // generated.
            if (!sprite && !string.IsNullOrWhiteSpace(spritePath))
            {
                sprite = Resources.Load<Sprite>(spritePath);
            }
            else
            {
                // The radius and outline passed in are doubled. For example, cornerSize 10 and
                // outlineSize 2 give radius 20, outline 4 and a 48x48 texture.
                Texture2D tex = CreateTexture(cornerSize * 2, outlineSize * 2, colorOutside, colorOutline, colorInside);
                sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(tex.width / 2, tex.height / 2), 200, 0, SpriteMeshType.Tight);
            }
            UpdateGeometry();
        }

        public void SetMeshToQuad(Vector2 size, Color vertexColor)
        {
            // The flag makes the next OnPopulateMesh emit the plain quad. The sprite is cleared so
            // the quad uses only vertexColor.
            clearMesh = true;
            this.size = size;
            this.vertexColor = vertexColor;
            sprite = null;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            float x;

            vh.Clear();

            if (clearMesh)
            {
                vh.AddVert(new Vector2(0, 0), vertexColor, new Vector2(0f, 0f));
                vh.AddVert(new Vector2(size.x, 0), vertexColor, new Vector2(1f, 0f));
                // Y grows downward as negative values, so the quad spans from the origin to
                // (size.x, -size.y).
                vh.AddVert(new Vector2(0, -size.y), vertexColor, new Vector2(0f, 1f));
                vh.AddVert(new Vector2(size.x, -size.y), vertexColor, new Vector2(1f, 1f));
                vh.AddTriangle(0, 1, 2);
                vh.AddTriangle(1, 3, 2);
                return;
            }
            
            // Each row of 6 vertices puts vertex c of row r at index 6r + c. The row Ys are the
            // top edge, the rect top, the end of the top corner band, the start of the bottom
            // corner band, the rect bottom and the full height.
            AddVertices(0, 0);
            AddVertices(-rect.y, 0);
            AddVertices(-(rect.y + cornerSize), 0.5f);
            AddVertices(-(rect.y + rect.height - cornerSize), 0.5f);
            AddVertices(-(rect.y + rect.height), 1);
            AddVertices(-size.y, 1);

            // The X positions follow the same pattern as the rows. UV 0 or 1 outside the rect
            // samples the texture border in the outside colour. 0 to 0.5 and 0.5 to 1 span the
            // circle's quarters at the corners, and a constant 0.5 in the middle samples the
            // circle's centre.
            void AddVertices(float y, float yuv)
            {
                x = 0;
                vh.AddVert(new Vector2(x, y), Color.white, new Vector2(0, yuv));
                x = rect.x;
                vh.AddVert(new Vector2(x, y), Color.white, new Vector2(0, yuv));
                x = rect.x + cornerSize;
                vh.AddVert(new Vector2(x, y), Color.white, new Vector2(0.5f, yuv));
                x = rect.x + rect.width - cornerSize;
                vh.AddVert(new Vector2(x, y), Color.white, new Vector2(0.5f, yuv));
                x = rect.x + rect.width;
                vh.AddVert(new Vector2(x, y), Color.white, new Vector2(1f, yuv));
                x = size.x;
                vh.AddVert(new Vector2(x, y), Color.white, new Vector2(1f, yuv));
            }

            // Each call fills one band of 5 cells between row increment/6 and the next row. The
            // flags change the diagonal in the top-right and bottom-left corner cells, so each of
            // the four corner cells splits along a diagonal that runs across its corner rather
            // than toward it.
            AddTriangles(0);
            AddTriangles(6, false, true);
            AddTriangles(12);
            AddTriangles(18, true);
            AddTriangles(24);

            void AddTriangles(int increment, bool flipLeft = false, bool flipRight = false)
            {
                vh.AddTriangle(increment, 1 + increment, 6 + increment);
                vh.AddTriangle(1 + increment, 7 + increment, 6 + increment);

                if (flipLeft)
                {
                    vh.AddTriangle(1 + increment, 2 + increment, 8 + increment);
                    vh.AddTriangle(1 + increment, 8 +increment, 7 + increment);
                }
                else
                {
                    vh.AddTriangle(1 + increment, 2 + increment, 7 + increment);
                    vh.AddTriangle(2 + increment, 8 + increment, 7 + increment);
                }

                vh.AddTriangle(2 + increment, 3 + increment, 8 + increment);
                vh.AddTriangle(3 + increment, 9 + increment, 8 + increment);

                if (flipRight)
                {
                    vh.AddTriangle(3 + increment, 4 + increment, 10 + increment);
                    vh.AddTriangle(3 + increment, 10 + increment, 9 + increment);
                }
                else
                {
                    vh.AddTriangle(3 + increment, 4 + increment, 9 + increment);
                    vh.AddTriangle(4 + increment, 10 + increment, 9 + increment);
                }

                vh.AddTriangle(4 + increment, 5 + increment, 10 + increment);
                vh.AddTriangle(5 + increment, 11 + increment, 10 + increment);
            }
        }

        private Texture2D CreateTexture(int radius, int outlineSize, Color colorOutside, Color colorOutline, Color colorInside)
        {
            // The texture holds the disc plus the outline ring on every side. Its centre pixel is
            // textureSize / 2.
            var textureSize = (radius + outlineSize) * 2;
            var tex = new Texture2D(textureSize, textureSize, TextureFormat.RGBA32, false);

            void DrawCircle(Color color, int x, int y, int radius)
            {
                var radiusSquare = radius * radius;
                for(var i = x - radius; i < x + radius + 1; i++)
                {
                    for(var j = y - radius; j < y + radius + 1; j++)
                    {
                        var dist = (x - i) * (x - i) + (y - j) * (y - j);
                        // The strict comparison leaves pixels at exactly the radius with the
                        // colour of the ring drawn before.
                        if(dist < radiusSquare)
                            tex.SetPixel(i, j, color);
                    }
                }
            }

            // Pixels between radius and radius + str are blended from innerColor to outerColor by
            // distance over the full outer radius. With radius 20 and str 4, distance 20 gives t ≈
            // 0.83 and distance 22 gives t ≈ 0.92.
            void DrawCircleGradient(Color innerColor, Color outerColor, int x, int y, int radius, int str)
            {
                var radiusSquare = radius * radius;
                var totalSquare = (radius + str) * (radius + str);

                for(var i = x - (radius + str); i < x + (radius + str) + 1; i++)
                {
                    for(var j = y - (radius + str); j < y + (radius + str) + 1; j++)
                    {
                        var dist = (x - i) * (x - i) + (y - j) * (y - j);
                        if(dist < radiusSquare || dist > totalSquare)
                            continue;

                        var interpolation = Mathf.Sqrt(dist) / (radius + str);
                        tex.SetPixel(i, j, Color.Lerp(innerColor, outerColor, interpolation));
                    }
                }
            }

            
            var size = textureSize * textureSize;
            var fillColorArray = new Color[size];

            for(var i = 0; i < size; ++i)
            {
                fillColorArray[i] = colorOutside;
            }

            // The whole texture starts in the outside colour. Then the ring is drawn, and the
            // solid disc is drawn last so it covers the ring's inner edge.
            tex.SetPixels(fillColorArray);
            DrawCircleGradient(colorOutline, colorOutside, textureSize / 2, textureSize / 2, radius, outlineSize);
            DrawCircle(colorInside, textureSize / 2, textureSize / 2, radius);
            // Uploads the pixels without mipmaps and drops the CPU-side copy, so the texture can't
            // be read or edited afterwards.
            tex.Apply(false, true);
            return tex;
        }
    }
}
