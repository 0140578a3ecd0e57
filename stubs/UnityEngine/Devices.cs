// Stand-in for the devices the game can ask for: Android's Java classes (there is no Android
// here, so every call gives null) and the on-screen touch controls of Unity's Standard Assets
// (UnityStandardAssets.CrossPlatformInput: no virtual button exists).
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className)
		{
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return default(T);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return default(T);
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}

namespace UnityStandardAssets.CrossPlatformInput
{
	public static class CrossPlatformInputManager
	{
		public static bool ButtonExists(string name)
		{
			return false;
		}

		public static bool GetButton(string name)
		{
			return false;
		}
	}

	public class Joystick : UnityEngine.MonoBehaviour
	{
		public float MovementScale = 1f;

		public void UpdateOigin()
		{
		}
	}
}
