// Stand-in for Unity's object model (Object, GameObject, Component, Transform, MonoBehaviour):
// an object tree with activation, lookup by name or path, copying and end-of-frame destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Object
	{
		internal bool m_destroyed;

		public virtual string name { get; set; }

		internal virtual bool IsAlive
		{
			get { return !m_destroyed; }
		}

		// 破棄済みのオブジェクトは null と等しい（Unity と同じ）
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || !a.IsAlive;
			bool bNull = b is null || !b.IsAlive;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object obj)
		{
			return obj != null;
		}

		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		// フレームの終わりに破棄する
		public static void Destroy(Object obj)
		{
			if (obj != null)
			{
				Engine.s_destroyQueue.Add(obj);
			}
		}

		// 階層ごと複製する。複製先は元と同じ親の下に置かれる
		public static T Instantiate<T>(T original) where T : Object
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(source, map);
			foreach (var pair in map.ToList())
			{
				if (pair.Key is Component from && !(from is Transform))
				{
					CopyFields(from, (Component)pair.Value, map);
				}
			}
			// The clone joins the original's parent here, whereas Unity's one-argument Instantiate
			// leaves the clone's parent null, making it a root object and not a sibling.
			copy.transform.Attach(source.transform.parent);
			return (T)map[original];
		}

		private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name + (map.Count == 0 ? "(Clone)" : ""), false);
			copy.m_activeSelf = source.m_activeSelf;
			map[source] = copy;
			RectTransform from = source.transform, to = copy.transform;
			map[from] = to;
			to.localPosition = from.localPosition;
			to.localScale = from.localScale;
			to.sizeDelta = from.sizeDelta;
			foreach (Component component in source.m_components.Skip(1))
			{
				Component clone = (Component)Activator.CreateInstance(component.GetType());
				clone.m_gameObject = copy;
				copy.m_components.Add(clone);
				map[component] = clone;
			}
			foreach (Transform child in from.m_children)
			{
				GameObject childCopy = CloneTree(child.gameObject, map);
				childCopy.transform.m_parent = to;
				to.m_children.Add(childCopy.transform);
			}
			return copy;
		}

		// Unity と同じく、スクリプトは public なフィールド、エンジン側の部品は全フィールドを写す
		private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour behaviour)
			{
				((Behaviour)to).enabled = behaviour.enabled;
			}
			bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
			for (Type type = from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engineType || field.IsPublic)
					{
						field.SetValue(to, CopyValue(field.GetValue(from), map));
					}
				}
			}
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			switch (value)
			{
			case null:
				return null;
			case Object obj:
				return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
			case UnityEventBase unityEvent:
				return unityEvent.CopyWith(target => target is Object obj && map.TryGetValue(obj, out Object mapped) ? mapped : target);
			case Array array:
				Array arrayCopy = (Array)array.Clone();
				for (int i = 0; i < arrayCopy.Length; i++)
				{
					arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
				}
				return arrayCopy;
			case IList list:
				IList listCopy = (IList)Activator.CreateInstance(list.GetType());
				foreach (object item in list)
				{
					listCopy.Add(CopyValue(item, map));
				}
				return listCopy;
			case IDictionary dictionary:
				IDictionary dictionaryCopy = (IDictionary)Activator.CreateInstance(dictionary.GetType());
				foreach (DictionaryEntry entry in dictionary)
				{
					dictionaryCopy[entry.Key] = CopyValue(entry.Value, map);
				}
				return dictionaryCopy;
			default:
				return value;
			}
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		private readonly RectTransform m_transform;

		public GameObject(string name) : this(name, true)
		{
		}

		internal GameObject(string name, bool register)
		{
			this.name = name;
			// Every object gets a RectTransform here, while in Unity only UI objects carry one and
			// others have a plain Transform.
			m_transform = new RectTransform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (register)
			{
				m_transform.Attach(null);
			}
		}

		public RectTransform transform
		{
			get { return m_transform; }
		}

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy
		{
			get { return m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy); }
		}

		internal string Path
		{
			get { return m_transform.m_parent == null ? name : m_transform.m_parent.gameObject.Path + "/" + name; }
		}

		public void SetActive(bool value)
		{
			m_activeSelf = value;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.m_gameObject = this;
			m_components.Add(component);
			return component;
		}

		public T GetComponent<T>()
		{
			return m_components.OfType<T>().FirstOrDefault();
		}

		public T[] GetComponents<T>()
		{
			return m_components.OfType<T>().ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return Engine.Walk(this, true).Select(obj => obj.GetComponent<T>()).FirstOrDefault(found => found != null);
		}

		// 階層内で有効なオブジェクトのうち、パスの末尾が一致する最初のもの
		public static GameObject Find(string name)
		{
			string[] names = name.Split('/');
			return Engine.AllObjects(true).FirstOrDefault(obj => obj.PathEndsWith(names));
		}

		internal bool PathEndsWith(string[] names)
		{
			Transform current = m_transform;
			for (int i = names.Length - 1; i >= 0; i--, current = current.m_parent)
			{
				if (current == null || current.gameObject.name != names[i])
				{
					return false;
				}
			}
			return true;
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;

		internal override bool IsAlive
		{
			get { return !m_destroyed && m_gameObject != null && m_gameObject.IsAlive; }
		}

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public RectTransform transform
		{
			get { return m_gameObject.transform; }
		}

		public override string name
		{
			get { return m_gameObject.name; }
			set { m_gameObject.name = value; }
		}

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return m_gameObject.GetComponents<T>();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Vector3 position
		{
			// The world position is only the sum of local positions up the chain and ignores the
			// parents' localScale, unlike Unity, where a scaled parent also scales the child's
			// offset.
			get { return m_parent == null ? localPosition : m_parent.position + localPosition; }
			set { localPosition = m_parent == null ? value : value - m_parent.position; }
		}

		// 親を変えてもワールド座標は保たれる
		public Transform parent
		{
			get { return m_parent; }
			set
			{
				Vector3 world = position;
				Attach(value);
				position = world;
			}
		}

		internal void Attach(Transform newParent)
		{
			(m_parent == null ? Engine.s_roots : m_parent.m_children).Remove(this);
			m_parent = newParent;
			(newParent == null ? Engine.s_roots : newParent.m_children).Add(this);
		}

		// 名前またはパスで子を探す（非アクティブな子も対象）
		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string name in path.Split('/'))
			{
				current = current.m_children.FirstOrDefault(child => child.gameObject.name == name);
				if (current == null)
				{
					return null;
				}
			}
			return current;
		}

		public IEnumerator GetEnumerator()
		{
			return m_children.ToList().GetEnumerator();
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;

		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Rect rect
		{
			// The rect is centred on the object, as in Unity with a pivot of (0.5, 0.5) and
			// anchors together; Unity uses the actual pivot, and with anchors apart the parent's
			// size also counts.
			get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); }
		}
	}

	public class YieldInstruction
	{
	}

	public class Coroutine : YieldInstruction
	{
		internal IEnumerator m_routine;
		internal MonoBehaviour m_owner;
		internal int m_resumeFrame;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_started;

		// 最初の yield まではその場で実行する
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine { m_routine = routine, m_owner = this };
			if (Engine.Resume(coroutine))
			{
				Engine.s_coroutines.Add(coroutine);
			}
			return coroutine;
		}
	}
}
