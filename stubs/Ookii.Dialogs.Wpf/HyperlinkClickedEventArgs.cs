// Stand-in for Ookii.Dialogs.Wpf: the data of TaskDialog.HyperlinkClicked, which is the clicked link's address.
using System;

namespace Ookii.Dialogs.Wpf
{
    /// <summary>
    /// Carries the address of a link the user clicked in a <see cref="TaskDialog"/>.
    /// </summary>
    public class HyperlinkClickedEventArgs : EventArgs
    {
        #region Fields

        private readonly string _href;

        #endregion

        #region Constructor

        public HyperlinkClickedEventArgs(string href)
        {
            _href = href;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The href attribute of the clicked link, exactly as written in the dialog's content.
        /// For example, <c>&lt;a href="https://example.com"&gt;site&lt;/a&gt;</c> gives
        /// "https://example.com".
        /// </summary>
        public string Href
        {
            get { return _href; }
        }

        #endregion
    }
}
