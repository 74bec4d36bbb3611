/*
 * Holds an app-wide awake flag that starts as true. Callers report state changes through
 * OnApplicationStateChange, which notifies any subscribers to the static event and then stores the
 * new value.
 */
namespace Brarito.Shared
{
    public class ApplicationManager
    {
        #region Fields (1) 

        public delegate void OnApplicationStateChangeDelegate(bool isAwake);
        public static event OnApplicationStateChangeDelegate OnApplicationStateChanged;
        #endregion Fields 

        #region Properties (1) 

        public static bool IsApplicationAwake { get; private set; } = true;
        #endregion Properties 

        #region Methods (1) 

        public static void OnApplicationStateChange(bool isAwake)
        {
            if (OnApplicationStateChanged != null)
            {
                OnApplicationStateChanged?.Invoke(isAwake);
            }

            // Assigned after the event is raised, so handlers that read IsApplicationAwake still
            // see the previous state.
            IsApplicationAwake = isAwake;
        }

        #endregion Methods 
    }
}
