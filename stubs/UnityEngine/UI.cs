// Stand-in for Unity's UI (UnityEngine.UI), its events (UnityEngine.Events) and event system
// (UnityEngine.EventSystems): text, images, buttons and sliders with keyboard focus.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		protected List<Delegate> m_calls = new List<Delegate>();

		// 複製時に、リスナーの対象を複製先へ付け替える
		internal UnityEventBase CopyWith(Func<object, object> mapTarget)
		{
			UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType());
			copy.m_calls = m_calls.Select(call => call.Target == null ? call : Delegate.CreateDelegate(call.GetType(), mapTarget(call.Target), call.Method)).ToList();
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			m_calls.Add(call);
		}

		public void Invoke()
		{
			foreach (UnityAction call in m_calls.ToList())
			{
				call();
			}
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			m_calls.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in m_calls.ToList())
			{
				call(arg0);
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	public interface IPointerUpHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public class PointerEventData
	{
		public PointerEventData(EventSystem eventSystem)
		{
		}
	}

	public class EventSystem
	{
		public static readonly EventSystem current = new EventSystem();
		internal GameObject m_selected;
		internal Action m_pointer;

		public GameObject currentSelectedGameObject
		{
			get { return m_selected; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			// This only stores the object; Unity's SetSelectedGameObject also sends OnDeselect to
			// the old selection and OnSelect to the new one.
			m_selected = selected;
		}

		private static Selectable Usable(GameObject obj)
		{
			Selectable selectable = obj != null && obj.activeInHierarchy ? obj.GetComponent<Selectable>() : null;
			return selectable != null && selectable.enabled && selectable.interactable ? selectable : null;
		}

		// キー操作：矢印でフォーカス移動、Return/Space でボタン、左右でスライダー
		internal void Process()
		{
			Action pointer = m_pointer;
			m_pointer = null;
			pointer?.Invoke();
			Selectable selected = Usable(m_selected);
			if (selected == null)
			{
				return;
			}
			// Only the four explicit targets are used; Unity's default Automatic navigation finds
			// neighbours by position, which this stub does not do.
			Navigation navigation = selected.navigation;
			Selectable target = null;
			if (selected is Slider slider && (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow)))
			{
				slider.value += (slider.maxValue - slider.minValue) / 10 * (Input.GetKeyDown(KeyCode.LeftArrow) ? -1 : 1);
			}
			else if (Input.GetKeyDown(KeyCode.UpArrow))
			{
				target = navigation.selectOnUp;
			}
			else if (Input.GetKeyDown(KeyCode.DownArrow))
			{
				target = navigation.selectOnDown;
			}
			else if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				target = navigation.selectOnLeft;
			}
			else if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				target = navigation.selectOnRight;
			}
			else if (selected is Button button && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space)))
			{
				button.onClick.Invoke();
			}
			if (target != null && Usable(target.gameObject) != null)
			{
				target.Select();
			}
		}

		// 次のフレームのマウスでのクリック：押したボタンにフォーカスが移ってから onClick
		public static void Click(GameObject obj)
		{
			current.m_pointer = () =>
			{
				Selectable selectable = Usable(obj);
				if (selectable != null)
				{
					selectable.Select();
					(selectable as Button)?.onClick.Invoke();
				}
			};
		}

		// 次のフレームでマウスでスライダーを動かして離す
		public static void Slide(GameObject obj, float value)
		{
			current.m_pointer = () =>
			{
				if (Usable(obj) is Slider slider)
				{
					slider.Select();
					Engine.SetMouseButton(true);
					slider.value = value;
					Engine.SetMouseButton(false);
					foreach (IPointerUpHandler handler in obj.GetComponents<IPointerUpHandler>())
					{
						handler.OnPointerUp(new PointerEventData(current));
					}
				}
			};
		}
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
	}

	public class Image : Graphic
	{
	}

	public struct Navigation
	{
		public Selectable selectOnUp;
		public Selectable selectOnDown;
		public Selectable selectOnLeft;
		public Selectable selectOnRight;
	}

	public class Selectable : Behaviour
	{
		public bool interactable = true;
		public Navigation navigation;

		public void Select()
		{
			EventSystems.EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : Events.UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		public class SliderEvent : Events.UnityEvent<float>
		{
		}

		public float minValue = 0f;
		public float maxValue = 1f;
		public SliderEvent onValueChanged = new SliderEvent();
		private float m_value;

		// 範囲に収め、変わったときだけ通知する
		public float value
		{
			get { return m_value; }
			set
			{
				float clamped = Math.Clamp(value, minValue, maxValue);
				if (clamped != m_value)
				{
					m_value = clamped;
					onValueChanged.Invoke(clamped);
				}
			}
		}
	}
}
