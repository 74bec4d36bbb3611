using System;

namespace Brarito.Shared
{
    /// <summary>
    /// Requests for the platform: the Android head listens to these events.
    /// </summary>
    public static class NativeManager
    {
        #region Events

        public static event Action<string, string, bool> ColorChanged;
        public static event Action<bool> VisibilityChanged;
        public static event Action<bool> OrientationChanged;
        public static event Action<string, bool> ToastMessageChanged;
        public static event EventHandler TerminateInvoke;

        #endregion Events

        #region Properties

        /// <summary>
        /// Follows the last orientation request: portrait unless full screen was asked for.
        /// </summary>
        public static bool IsPortrait { get; private set; } = true;

        #endregion Properties

        #region Methods

        /// <summary>
        /// lightColor is used for the bars of older Android versions in the light theme.
        /// </summary>
        public static void SetNativeBarColor(string color, string lightColor, bool isLight) => ColorChanged?.Invoke(color, lightColor, isLight);

        public static void SetNativeBarVisibility(bool isVisible) => VisibilityChanged?.Invoke(isVisible);

        public static void SetNativeDeviceOrientation(bool isFullscreen)
        {
            IsPortrait = !isFullscreen;
            OrientationChanged?.Invoke(isFullscreen);
        }

        public static void ShowToast(string text, bool isShort) => ToastMessageChanged?.Invoke(text, isShort);

        public static void Terminate() => TerminateInvoke?.Invoke(null, EventArgs.Empty);

        #endregion Methods
    }
}
