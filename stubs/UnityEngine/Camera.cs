// Stands in for Unity's Camera: settings and a plain projection from the camera's transform; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;

		// As Unity: the first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in allCameras)
					if (c.tag == "MainCamera")
						return c;
				return null;
			}
		}

		public static Camera mainCamera { get { return main; } }

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> found = new List<Camera>();
				foreach (Object o in FindObjectsOfType(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.gameObject.activeInHierarchy)
						found.Add(c);
				}
				return found.ToArray();
			}
		}

		/// <summary>
		/// Always the whole screen's size in this stub, whereas Unity gives the size of the
		/// camera's own pixel rect, which can be smaller than the screen.
		/// </summary>
		public float pixelWidth { get { return Screen.width; } }
		public float pixelHeight { get { return Screen.height; } }
		float Aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

		// Half the view's height at distance z in front of the camera.
		float HalfHeight(float z)
		{
			return orthographic ? orthographicSize : z * (float)System.Math.Tan(fieldOfView * System.Math.PI / 360.0);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight(l.z), w = h * Aspect;
			return new Vector3(0.5f + l.x / (2f * w), 0.5f + l.y / (2f * h), l.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float h = HalfHeight(position.z), w = h * Aspect;
			Vector3 l = new Vector3((position.x / pixelWidth - 0.5f) * 2f * w, (position.y / pixelHeight - 0.5f) * 2f * h, position.z);
			return transform.position + transform.rotation * l;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 a = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 b = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(a, b - a);
		}
	}
}
