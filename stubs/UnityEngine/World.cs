// Stand-in for Unity's 2D world parts: camera, sprites, colliders and tilemaps
// (UnityEngine.Tilemaps). Nothing is drawn; sprites only have a name and a size.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
	}

	public class Sprite : Object
	{
		public Vector2 size;

		public Sprite(string name, Vector2 size)
		{
			this.name = name;
			this.size = size;
		}
	}

	public class SpriteRenderer : Component
	{
		public Sprite sprite;
		public bool enabled = true;

		public Bounds bounds
		{
			// The bounds use the sprite size at a scale of one; in Unity a renderer's bounds grow
			// with the transform's scale.
			get { return new Bounds(transform.position, sprite == null ? new Vector3() : (Vector3)sprite.size); }
		}
	}

	public class Collider2D : Behaviour
	{
		public Vector2 size = new Vector2(1, 1);

		public Bounds bounds
		{
			get { return new Bounds(transform.position, size); }
		}
	}
}

namespace UnityEngine.Tilemaps
{
	public class TileBase : Object
	{
	}

	public class Tile : TileBase
	{
	}

	// セルは 1 単位。座標はタイルマップの位置からの床関数
	public class Tilemap : Component
	{
		private Dictionary<Vector3Int, TileBase> m_cells = new Dictionary<Vector3Int, TileBase>();

		public TileBase GetTile(Vector3Int position)
		{
			return m_cells.TryGetValue(position, out TileBase tile) ? tile : null;
		}

		public T GetTile<T>(Vector3Int position) where T : TileBase
		{
			return GetTile(position) as T;
		}

		private void SetTile(Vector3Int position, TileBase tile)
		{
			if (tile == null)
			{
				m_cells.Remove(position);
			}
			else
			{
				m_cells[position] = tile;
			}
		}

		// x が最も速く、次に y、z の順
		public void SetTilesBlock(BoundsInt position, TileBase[] tileArray)
		{
			int index = 0;
			for (int z = 0; z < position.size.z; z++)
			{
				for (int y = 0; y < position.size.y; y++)
				{
					for (int x = 0; x < position.size.x && index < tileArray.Length; x++)
					{
						SetTile(new Vector3Int(position.position.x + x, position.position.y + y, position.position.z + z), tileArray[index++]);
					}
				}
			}
		}

		public void ClearAllTiles()
		{
			m_cells.Clear();
		}

		public Vector3Int WorldToCell(Vector3 position)
		{
			Vector3 local = position - transform.position;
			return new Vector3Int(Mathf.FloorToInt(local.x), Mathf.FloorToInt(local.y), Mathf.FloorToInt(local.z));
		}

		public Vector3 CellToWorld(Vector3Int cell)
		{
			return new Vector3(cell.x, cell.y, cell.z) + transform.position;
		}
	}
}
