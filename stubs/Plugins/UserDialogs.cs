// Stand-in for Acr.UserDialogs, which no registry serves here: the progress dialog. The dialogs
// that are showing are listed in UserDialogs.Showing, where the stand-in device reads them.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        None,
        Clear,
        Black,
        Gradient
    }

    public class ProgressDialogConfig
    {
        public string Title { get; set; }
        public bool IsDeterministic { get; set; }
        public MaskType MaskType { get; set; }

        public ProgressDialogConfig SetTitle(string title) { Title = title; return this; }
        public ProgressDialogConfig SetIsDeterministic(bool isDeterministic) { IsDeterministic = isDeterministic; return this; }
        public ProgressDialogConfig SetMaskType(MaskType maskType) { MaskType = maskType; return this; }
    }

    public interface IProgressDialog : IDisposable
    {
        void Hide();
    }

    public interface IUserDialogs
    {
        IProgressDialog Progress(ProgressDialogConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new DialogsImpl();

        public static readonly List<ProgressDialogConfig> Showing = new List<ProgressDialogConfig>();

        public static void Init(object activity)
        {
        }

        class DialogsImpl : IUserDialogs
        {
            /// <summary>
            /// Nothing is drawn here: the config is only added to Showing until Hide or Dispose
            /// removes it, whereas Acr.UserDialogs puts a progress dialog on screen.
            /// </summary>
            public IProgressDialog Progress(ProgressDialogConfig config)
            {
                lock (Showing) Showing.Add(config);
                return new ProgressImpl(config);
            }
        }

        class ProgressImpl : IProgressDialog
        {
            readonly ProgressDialogConfig _config;
            public ProgressImpl(ProgressDialogConfig config) { _config = config; }
            public void Hide() { lock (Showing) Showing.Remove(_config); }
            public void Dispose() { Hide(); }
        }
    }
}
