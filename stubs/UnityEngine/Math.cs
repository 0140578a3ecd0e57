// Stand-in for Unity's value types and maths helpers (vectors, rectangles, bounds, colours,
// Mathf, Random).
using System;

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

		public static implicit operator Vector2(Vector3 v)
		{
			return new Vector2(v.x, v.y);
		}

		public static implicit operator Vector3(Vector2 v)
		{
			return new Vector3(v.x, v.y, 0);
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z = 0)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public override string ToString()
		{
			// Formats with the current culture, so a locale with a decimal comma prints 1,00;
			// Unity formats vectors with the invariant culture.
			return string.Format("({0:0.00}, {1:0.00}, {2:0.00})", x, y, z);
		}
	}

	public struct Vector2Int
	{
		public int x;
		public int y;

		public Vector2Int(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3Int : IEquatable<Vector3Int>
	{
		public int x;
		public int y;
		public int z;

		public Vector3Int(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public bool Equals(Vector3Int other)
		{
			return x == other.x && y == other.y && z == other.z;
		}

		public override bool Equals(object other)
		{
			return other is Vector3Int v && Equals(v);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(x, y, z);
		}

		public static bool operator ==(Vector3Int a, Vector3Int b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Vector3Int a, Vector3Int b)
		{
			return !a.Equals(b);
		}
	}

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
			get { return x; }
		}

		public float yMin
		{
			get { return y; }
		}

		public float xMax
		{
			get { return x + width; }
		}

		public float yMax
		{
			get { return y + height; }
		}
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 min
		{
			get { return new Vector3(center.x - size.x / 2, center.y - size.y / 2, center.z - size.z / 2); }
		}

		public Vector3 max
		{
			get { return new Vector3(center.x + size.x / 2, center.y + size.y / 2, center.z + size.z / 2); }
		}
	}

	public struct BoundsInt
	{
		public Vector3Int position;
		public Vector3Int size;

		public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
		{
			position = new Vector3Int(xMin, yMin, zMin);
			size = new Vector3Int(sizeX, sizeY, sizeZ);
		}
	}

	public struct Color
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

		public static Color white
		{
			get { return new Color(1, 1, 1); }
		}

		public static Color black
		{
			get { return new Color(0, 0, 0); }
		}

		public static Color red
		{
			get { return new Color(1, 0, 0); }
		}

		public static Color blue
		{
			get { return new Color(0, 0, 1); }
		}
	}

	public static class Mathf
	{
		public static float Abs(float value)
		{
			return Math.Abs(value);
		}

		// Unity と同じく偶数丸め
		public static float Round(float value)
		{
			return MathF.Round(value);
		}

		public static int FloorToInt(float value)
		{
			return (int)MathF.Floor(value);
		}
	}

	public static class Random
	{
		private static readonly System.Random s_random = new System.Random();

		public static float value
		{
			// NextDouble never returns 1, while Unity's Random.value may return 1.0 because its
			// range is inclusive.
			get { return (float)s_random.NextDouble(); }
		}
	}
}
