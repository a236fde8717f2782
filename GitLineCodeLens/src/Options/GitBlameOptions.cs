/*
 * Holds the blame display settings as bindable properties whose setters go through SetProperty
 * from the Extensibility UI base class, so bound views get property-change notifications.
 * FromSettings copies a settings snapshot into these properties, converting values whose snapshot
 * type differs and deriving those that depend on others.
 */
using GitLineCodeLens.Enums;
using Microsoft.VisualStudio.Extensibility.UI;

namespace GitLineCodeLens.Options
{

    internal class GitBlameOptions : NotifyPropertyChangedObject
    {

        /// <summary>
        /// Reads .Value from each snapshot setting it copies; RecordLogsOpen is not among them, so
        /// that property keeps whatever it held before.
        /// </summary>
        public void FromSettings(GitBlameSettingsSnapshot snapshot)
        {
            UseLocalGit = snapshot.UseLocalGit.Value;
            // Reads UseLocalGit after it was just assigned, so this line must stay below it: with
            // local Git off the result is always false, e.g. UseLocalGit false and snapshot true
            // gives false.
            IgnoreTrimWhiteSpace = UseLocalGit && snapshot.IgnoreTrimWhiteSpace.Value;
            HideUncommitInformation = snapshot.HideUncommitInformation.Value;
            CustomAvatarSource = snapshot.CustomAvatarSource.Value;
            InlineBlameEnable = snapshot.InlineBlameEnable.Value;
            InlineBlameAnimateEnable = snapshot.InlineBlameAnimateEnable.Value;
            // The snapshot's opacity values are cast explicitly to double to fit these properties;
            // AvatarOpacity below is handled the same way.
            InlineBlameTextOpacity = (double)snapshot.InlineBlameTextOpacity.Value;
            // Kept as text; Theme.Update parses it with Utilities.FromHexColor and uses theme
            // colors instead whenever that returns null.
            InlineBlameTextColor = snapshot.InlineBlameTextColor.Value;
            InlineBlameFormat = snapshot.InlineBlameFormat.Value;
            ShowAvatarInLine = snapshot.ShowAvatarInLine.Value;
            AvatarOpacity = (double)snapshot.AvatarOpacity.Value;
            MarginBlameEnable = snapshot.MarginBlameEnable.Value;
            MarginBlameFormat = snapshot.MarginBlameFormat.Value;
            PersonalAccessToken = snapshot.PersonalAccessToken.Value;
            // Only the exact name "MouseHover" selects hover. Any other string, including a null
            // or unknown one, selects Ctrl.
            InlineBlameTriggerMode = snapshot.InlineBlameTriggerMode.Value == nameof(TriggerMode.MouseHover) ? TriggerMode.MouseHover : TriggerMode.Ctrl;
        }

        private bool _UseLocalGit;
        public bool UseLocalGit
        {
            get => _UseLocalGit; set
            {
                // SetProperty takes the field by ref so it can both store the new value and raise
                // the notification for this property; every property below follows the same
                // pattern.
                SetProperty(ref _UseLocalGit, value);
            }
        }

        private bool _IgnoreTrimWhiteSpace;
        public bool IgnoreTrimWhiteSpace
        {
            get => _IgnoreTrimWhiteSpace; set
            {
                SetProperty(ref _IgnoreTrimWhiteSpace, value);
            }
        }

        private bool _HideUncommitInformation;
        public bool HideUncommitInformation
        {
            get => _HideUncommitInformation; set
            {
                SetProperty(ref _HideUncommitInformation, value);
            }
        }

        private string _CustomAvatarSource;
        public string CustomAvatarSource
        {
            get => _CustomAvatarSource; set
            {
                SetProperty(ref _CustomAvatarSource, value);
            }
        }

        private bool _InlineBlameEnable;
        public bool InlineBlameEnable
        {
            get => _InlineBlameEnable; set
            {
                SetProperty(ref _InlineBlameEnable, value);
            }
        }

        private bool _InlineBlameAnimateEnable;
        public bool InlineBlameAnimateEnable
        {
            get => _InlineBlameAnimateEnable; set
            {
                SetProperty(ref _InlineBlameAnimateEnable, value);
            }
        }

        /// <summary>
        /// Assigned only by FromSettings, which maps the stored name to one of two TriggerMode
        /// values.
        /// </summary>
        private TriggerMode _InlineBlameTriggerMode;
        public TriggerMode InlineBlameTriggerMode
        {
            get => _InlineBlameTriggerMode; set
            {
                SetProperty(ref _InlineBlameTriggerMode, value);
            }
        }

        private double _InlineBlameTextOpacity;
        public double InlineBlameTextOpacity
        {
            get => _InlineBlameTextOpacity; set
            {
                SetProperty(ref _InlineBlameTextOpacity, value);
            }
        }

        private string _InlineBlameTextColor;
        public string InlineBlameTextColor
        {
            get => _InlineBlameTextColor; set
            {
                SetProperty(ref _InlineBlameTextColor, value);
            }
        }

        private string _InlineBlameFormat;
        public string InlineBlameFormat
        {
            get => _InlineBlameFormat; set
            {
                SetProperty(ref _InlineBlameFormat, value);
            }
        }

        private bool _ShowAvatarInLine;
        public bool ShowAvatarInLine
        {
            get => _ShowAvatarInLine; set
            {
                SetProperty(ref _ShowAvatarInLine, value);
            }
        }

        private double _AvatarOpacity;
        public double AvatarOpacity
        {
            get => _AvatarOpacity; set
            {
                SetProperty(ref _AvatarOpacity, value);
            }
        }

        private bool _MarginBlameEnable;
        public bool MarginBlameEnable
        {
            get => _MarginBlameEnable; set
            {
                SetProperty(ref _MarginBlameEnable, value);
            }
        }

        private string _MarginBlameFormat;
        public string MarginBlameFormat
        {
            get => _MarginBlameFormat; set
            {
                SetProperty(ref _MarginBlameFormat, value);
            }
        }

        private bool _RecordLogsOpen;
        public bool RecordLogsOpen
        {
            get => _RecordLogsOpen; set
            {
                SetProperty(ref _RecordLogsOpen, value);
            }
        }

        private string _PersonalAccessToken;
        public string PersonalAccessToken
        {
            get => _PersonalAccessToken; set
            {
                SetProperty(ref _PersonalAccessToken, value);
            }
        }
    };
}
