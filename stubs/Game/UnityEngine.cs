// Stand-in for the UnityEngine types that the mods use: plain math structs and the immediate-mode
// GUI state (colours, groups, the current event) that the host drives. Nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    /// <summary>
    /// Only the heading is kept: eulerAngles.y, in degrees clockwise from +z.
    /// </summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion LookRotation(Vector3 forward)
        {
            float angle = (float)(Math.Atan2(forward.x, forward.z) * 180.0 / Math.PI);
            return new Quaternion { eulerAngles = new Vector3(0f, (angle + 360f) % 360f, 0f) };
        }
    }

    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red => new Color(1f, 0f, 0f);

        public static Color white => new Color(1f, 1f, 1f);

        public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(r, g, b, a);

        /// <summary>
        /// Compares the four channels exactly, while Unity's Color == allows a tiny tolerance, so
        /// nearly equal colours count as different here.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.Equals(y);

        public static bool operator !=(Color x, Color y) => !x.Equals(y);
    }

    /// <summary>
    /// Setting xMin or yMin keeps the opposite edge where it was, as Unity's Rect does.
    /// </summary>
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin
        {
            get => x;
            set
            {
                width += x - value;
                x = value;
            }
        }

        public float yMin
        {
            get => y;
            set
            {
                height += y - value;
                y = value;
            }
        }

        public float xMax
        {
            get => x + width;
            set => width = value - x;
        }

        public float yMax
        {
            get => y + height;
            set => height = value - y;
        }

        public bool Contains(Vector2 point) => point.x >= x && point.x < xMax && point.y >= y && point.y < yMax;
    }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleLeft,
        MiddleCenter
    }

    public enum EventType
    {
        MouseDown,
        Repaint,
        Layout,
        Used
    }

    /// <summary>
    /// The host sets the current event; mousePosition is in screen coordinates.
    /// </summary>
    public class Event
    {
        /// <summary>
        /// A plain static field that the host replaces; in Unity the engine sets Event.current for
        /// each GUI event.
        /// </summary>
        public static Event current = new Event { type = EventType.Repaint, mousePosition = new Vector2(-1f, -1f) };

        public EventType type;
        public Vector2 mousePosition;

        public void Use()
        {
            type = EventType.Used;
        }
    }

    public class Texture
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Material
    {
        public Texture mainTexture;
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static Color contentColor = Color.white;

        private static readonly Stack<Vector2> groups = new Stack<Vector2>();

        /// <summary>
        /// Screen offset of the innermost group.
        /// </summary>
        public static Vector2 Offset => groups.Count == 0 ? new Vector2(0f, 0f) : groups.Peek();

        /// <summary>
        /// Only the offset is stacked. Unity's BeginGroup also clips drawing to the group rect,
        /// which this stub does not.
        /// </summary>
        public static void BeginGroup(Rect position)
        {
            groups.Push(new Vector2(Offset.x + position.x, Offset.y + position.y));
        }

        public static void EndGroup()
        {
            groups.Pop();
        }

        public static Rect ToScreen(Rect rect) => new Rect(rect.x + Offset.x, rect.y + Offset.y, rect.width, rect.height);

        /// <summary>
        /// Draws nothing, unlike Unity's GUI.DrawTexture.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }
}
