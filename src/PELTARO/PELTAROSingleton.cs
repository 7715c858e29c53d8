/*
 * Provides two singleton bases. The plain class is created on first access under a lock. The
 * MonoBehaviour one registers itself in Awake and is kept across scene loads. Release and
 * application quit clear its stored instance.
 */
namespace PELTARO
{
    using UnityEngine;
    using System;



	[Serializable]
	public class SingletonClass<T> where T : new()
	{
		private static T s_Instance = default(T);
		private static System.Object s_syncObj = new System.Object ();


		public static T instance
		{
			get {
				if( s_Instance == null ) {
					// ＤＣＬ(Double Checking Lock)する.
					lock( s_syncObj ) {
						// Rechecked inside the lock so two threads cannot both construct T.
						if( s_Instance == null ) {
							s_Instance = new T();
						}
					}
				}

				return s_Instance;
			}
		}
	}

    public class SingletonMonoBehaviourClass<T> : MonoBehaviour where T : UnityEngine.Object, new()
    {
        private static T s_Instance = null;
        private static System.Object s_syncObj = new System.Object();

        // override this function.
        protected virtual void Awake()
        {
            // ゲームオブジェクトが消えないようにしておく.
            DontDestroyOnLoad(gameObject);
            // Each Awake overwrites the instance, so the most recently awakened object wins.
            s_Instance = this as T;
        }

        /// <summary>
        ///	呼べばインスタンスを明示的に削除
        /// </summary>
        public static void Release()
        {
            if (s_Instance != null)
            {
                MonoBehaviour mb = s_Instance as MonoBehaviour;
                // Destroys the whole game object, not just this component.
                GameObject.Destroy(mb.gameObject);
                s_Instance = null;
            }
        }

        protected virtual void OnApplicationQuit()
        {
            s_Instance = null;
        }
    }
}
