// Stand-in for the engine's asset types: Mesh (with real bounds, normals and mesh combining),
// CombineInstance, Material, Shader, Texture, Texture2D (pixels kept in memory, PNG encoding,
// image size read from PNG/JPEG data), Font and TextAsset. Nothing reaches a GPU.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        // Arrays are replaced, never changed in place, so copies may share them.
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        int[] m_Triangles = new int[0];

        public Mesh()
        {
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_UV.Clone(); }
            set { m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        // Setting the triangles recalculates the bounds, as the engine does.
        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                m_Triangles = value == null ? new int[0] : (int[])value.Clone();
                RecalculateBounds();
            }
        }

        public int vertexCount
        {
            get { return m_Vertices.Length; }
        }

        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Each vertex normal is the normalized sum of its triangles' (area weighted) normals.
        public void RecalculateNormals()
        {
            float[] sum = new float[m_Vertices.Length * 3];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 e1 = m_Vertices[b] - m_Vertices[a];
                Vector3 e2 = m_Vertices[c] - m_Vertices[a];
                float nx = e1.y * e2.z - e1.z * e2.y;
                float ny = e1.z * e2.x - e1.x * e2.z;
                float nz = e1.x * e2.y - e1.y * e2.x;
                foreach (int v in new int[] { a, b, c })
                {
                    sum[v * 3] += nx;
                    sum[v * 3 + 1] += ny;
                    sum[v * 3 + 2] += nz;
                }
            }
            Vector3[] normals = new Vector3[m_Vertices.Length];
            for (int v = 0; v < normals.Length; v++)
            {
                float x = sum[v * 3], y = sum[v * 3 + 1], z = sum[v * 3 + 2];
                float length = (float)Math.Sqrt(x * x + y * y + z * z);
                normals[v] = length > 0f ? new Vector3(x / length, y / length, z / length) : Vector3.zero;
            }
            m_Normals = normals;
        }

        // Joins the meshes into this one, each moved by its matrix when useMatrices.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            // mergeSubMeshes is ignored, since this Mesh has no submeshes: every instance's
            // triangles go into one list, with each index shifted by offset, the count of vertices
            // gathered before that mesh. Unity, given false, keeps each instance as its own
            // submesh.
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> triangles = new List<int>();
            bool anyNormals = false, anyUV = false;
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null)
                    continue;
                int offset = vertices.Count;
                Matrix4x4 matrix = ci.transform;
                Matrix4x4 normalMatrix = matrix.inverse.transpose;
                bool hasNormals = m.m_Normals.Length == m.m_Vertices.Length;
                bool hasUV = m.m_UV.Length == m.m_Vertices.Length;
                anyNormals |= hasNormals && m.m_Vertices.Length > 0;
                anyUV |= hasUV && m.m_Vertices.Length > 0;
                for (int i = 0; i < m.m_Vertices.Length; i++)
                {
                    vertices.Add(useMatrices ? matrix.MultiplyPoint3x4(m.m_Vertices[i]) : m.m_Vertices[i]);
                    Vector3 n = hasNormals ? m.m_Normals[i] : Vector3.zero;
                    normals.Add(useMatrices && hasNormals ? normalMatrix.MultiplyVector(n).normalized : n);
                    uv.Add(hasUV ? m.m_UV[i] : Vector2.zero);
                }
                foreach (int t in m.m_Triangles)
                    triangles.Add(t + offset);
            }
            m_Vertices = vertices.ToArray();
            m_Normals = anyNormals ? normals.ToArray() : new Vector3[0];
            m_UV = anyUV ? uv.ToArray() : new Vector2[0];
            m_Triangles = triangles.ToArray();
            RecalculateBounds();
        }

        // The axis-aligned box around a local box moved by a matrix.
        internal static Bounds TransformBounds(Matrix4x4 matrix, Bounds box)
        {
            Vector3 c = box.center, e = box.extents;
            Vector3 min = Vector3.zero, max = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(c.x + ((i & 1) != 0 ? e.x : -e.x), c.y + ((i & 2) != 0 ? e.y : -e.y), c.z + ((i & 4) != 0 ? e.z : -e.z));
                Vector3 p = matrix.MultiplyPoint3x4(corner);
                if (i == 0)
                {
                    min = p;
                    max = p;
                    continue;
                }
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        // Shaders are named assets; a name not met before gives a blank shader of that name.
        public static Shader Find(string name)
        {
            Shader shader;
            // Unity's Shader.Find returns null for a shader it cannot find, while this stub makes
            // a blank shader under that name and caches it, so a lookup here never gives null.
            if (!s_Shaders.TryGetValue(name, out shader))
            {
                shader = new Shader();
                shader.name = name;
                s_Shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        // Built from shader source: the shader takes the name the source gives it.
        public Material(string contents)
        {
            Match m = Regex.Match(contents, "Shader\\s*\"([^\"]*)\"");
            shader = new Shader();
            shader.name = m.Success ? m.Groups[1].Value : "";
            color = Color.white;
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            color = Color.white;
        }

        public Shader shader { get; set; }

        public Color color { get; set; }

        // Nothing is drawn; a pass is ready when there is a shader to draw with.
        public bool SetPass(int pass)
        {
            return shader != null && pass >= 0;
        }
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public virtual int width
        {
            get { return m_Width; }
        }
    }

    public sealed class Texture2D : Texture
    {
        // Pixels, bottom row first, made when first needed.
        Color[] m_Pixels;
        // The image data last loaded, while no pixel has been set since.
        byte[] m_Image;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            // The format and mipmap arguments are ignored, unlike Unity, where they set the
            // texture's pixel format and whether it gets a mip chain; only the width and height
            // are kept.
            m_Width = width;
            m_Height = height;
        }

        Color[] Pixels
        {
            get
            {
                if (m_Pixels == null)
                    m_Pixels = new Color[m_Width * m_Height];
                return m_Pixels;
            }
        }

        int Index(int x, int y)
        {
            x %= m_Width;
            y %= m_Height;
            if (x < 0)
                x += m_Width;
            if (y < 0)
                y += m_Height;
            return y * m_Width + x;
        }

        public void SetPixel(int x, int y, Color color)
        {
            Pixels[Index(x, y)] = color;
            m_Image = null;
        }

        // Uploads to the GPU in the engine; nothing to do here.
        public void Apply()
        {
        }

        internal override void OnCloned()
        {
            if (m_Pixels != null)
                m_Pixels = (Color[])m_Pixels.Clone();
        }

        // Takes the size from PNG or JPEG data and keeps the data; the pixels are not decoded.
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (!ReadImageSize(data, out w, out h))
                return false;
            m_Width = w;
            m_Height = h;
            m_Pixels = null;
            m_Image = (byte[])data.Clone();
            return true;
        }

        static bool IsPng(byte[] data)
        {
            return data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
        }

        static bool ReadImageSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (IsPng(data))
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return true;
            }
            if (data == null || data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
                return false;
            int i = 2;
            while (i + 9 < data.Length && data[i] == 0xFF)
            {
                int marker = data[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = (data[i + 5] << 8) | data[i + 6];
                    width = (data[i + 7] << 8) | data[i + 8];
                    return true;
                }
                i += 2 + ((data[i + 2] << 8) | data[i + 3]);
            }
            return false;
        }

        // The loaded PNG as it was, or the pixels written as an RGBA PNG.
        public byte[] EncodeToPNG()
        {
            if (IsPng(m_Image))
                return (byte[])m_Image.Clone();
            // After LoadImage with JPEG data, m_Pixels is null and m_Image is not PNG, so this
            // writes a fresh all-zero (transparent black) image of the loaded size; Unity would
            // encode the decoded picture instead.
            Color[] pixels = Pixels;
            MemoryStream raw = new MemoryStream();
            for (int y = m_Height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < m_Width; x++)
                {
                    Color c = pixels[y * m_Width + x];
                    raw.WriteByte(ToByte(c.r));
                    raw.WriteByte(ToByte(c.g));
                    raw.WriteByte(ToByte(c.b));
                    raw.WriteByte(ToByte(c.a));
                }
            }
            byte[] scanlines = raw.ToArray();
            MemoryStream zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x9C);
            using (DeflateStream deflate = new DeflateStream(zlib, CompressionMode.Compress, true))
                deflate.Write(scanlines, 0, scanlines.Length);
            WriteUInt(zlib, Adler32(scanlines));

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            MemoryStream header = new MemoryStream();
            WriteUInt(header, (uint)m_Width);
            WriteUInt(header, (uint)m_Height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", zlib.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte ToByte(float v)
        {
            return (byte)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f);
        }

        static void WriteUInt(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24));
            s.WriteByte((byte)(v >> 16));
            s.WriteByte((byte)(v >> 8));
            s.WriteByte((byte)v);
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] chunk = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++)
                chunk[i] = (byte)type[i];
            Array.Copy(data, 0, chunk, 4, data.Length);
            WriteUInt(s, (uint)data.Length);
            s.Write(chunk, 0, chunk.Length);
            WriteUInt(s, Crc32(chunk));
        }

        static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (byte d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }

        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte d in data)
            {
                crc ^= d;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }

    public sealed class Font : Object
    {
        public delegate void FontTextureRebuildCallback();

        public FontTextureRebuildCallback textureRebuildCallback { get; set; }

        // Glyphs are never rendered into a texture here, so there is nothing to request.
        public void RequestCharactersInTexture(string characters, int size)
        {
        }
    }

    public class TextAsset : Object
    {
        readonly string m_Text;

        // Stand-in API: Resources builds text assets from files; the host and tests may too.
        public TextAsset(string text, string name)
        {
            m_Text = text;
            this.name = name;
        }

        public string text
        {
            get { return m_Text; }
        }

        public override string ToString()
        {
            return m_Text;
        }
    }
}
