/*
 * Declares static state for the MainWindow partial class; since it is static, each value is shared
 * by every MainWindow instance rather than held per window.
 */
using System;
using System.ComponentModel;
using System.IO.Pipes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Management;
using System.Windows.Markup;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using UC_UserScenario;
using System.CodeDom.Compiler;
using System.Windows.Media.Media3D;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using UC_ControlMode;
using UC_NewsAndUpdate;
using UC_MysticLight;

namespace NormeLor
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged, IMMNotificationClient
    {
        /// <summary>
        /// One object for the whole class, so any lock taken on it serializes across all windows.
        /// </summary>
        private static object syncLockObj = new object();
        private static double VerticalScale_X = 1.7778;
        /// <summary>
        /// Evaluates in floating point to 0.5625; the value on the line above is its reciprocal
        /// rounded to four decimal places.
        /// </summary>
        private static double VerticalScale_Y = 1080.0 / 1920.0;
        /// <summary>
        /// Holds the local time at which the static fields were initialized, until reassigned.
        /// </summary>
        private static DateTime Timestamps_LaunchMcxMainUI_FromServer = DateTime.Now;
        private static int iRetryCounter_GetFocusRepeatedly = 0;
        private static int iMaxOfRetries_GetFocusRepeatedly = 0;
        private static bool isInEntryUI = true;
        /// <summary>
        /// Starts as a zero thickness on every side.
        /// </summary>
        private static Thickness mMainMenuItem_GotFocus_Margin = new Thickness();
        private static bool mIsSupportedNewUI = false;
        private static bool mIsGettingGameBarAppVersion = false;
        private static bool mIsGettingGameBarWidgetVersion = false;
    }
}
