// Stand-in for the Unity engine (UnityEngine): rendering types, which hold data only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // Local bounds in world units: rect size / pixelsPerUnit, offset by the pivot (pivot is 0..1 of the rect).
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                Vector3 center = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            Sprite sprite = new Sprite();
            sprite.texture = texture;
            sprite.rect = rect;
            sprite.pivot = pivot;
            sprite.pixelsPerUnit = pixelsPerUnit;
            return sprite;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public Color color = Color.white;
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material()
        {
        }

        public Material(Material source)
        {
            mainTexture = source.mainTexture;
            color = source.color;
            textures = new Dictionary<string, Texture>(source.textures);
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
        }

        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public void SetFloat(string name, float value) { floats[name] = value; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];

        /// <summary>
        /// Empty in this stub; Unity recomputes the mesh's normals from its triangles.
        /// </summary>
        public void RecalculateNormals()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        private Material myMaterial;

        // A renderer without a material gets a blank one on first use.
        public Material material
        {
            get
            {
                // Here the getter returns the assigned Material itself, shared with its other
                // holders; Unity's gives each renderer its own copy on first access.
                if ((object)myMaterial == null)
                {
                    myMaterial = new Material();
                }
                return myMaterial;
            }
            set { myMaterial = value; }
        }

        // World bounds; a plain renderer is a point at its position.
        public virtual Bounds bounds
        {
            // MeshRenderer inherits this, so mesh bounds are a point too; Unity's bounds enclose
            // the drawn geometry.
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        // The sprite's bounds scaled by the transform's lossy scale, around its position.
        public override Bounds bounds
        {
            get
            {
                if (sprite == null)
                {
                    return base.bounds;
                }
                Vector3 scale = transform.lossyScale;
                Bounds local = sprite.bounds;
                Vector3 center = transform.position + Vector3.Scale(local.center, scale);
                Vector3 size = Vector3.Scale(local.size, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z)));
                return new Bounds(center, size);
            }
        }
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Empty in this stub, unlike Unity, where these start, stop and clear particles.
        /// </summary>
        public void Play() { }
        public void Stop() { }
        public void Clear() { }
    }

    public class GUIText : Behaviour
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }
}
