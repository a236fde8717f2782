/*
 * Holds the extension's general settings as model properties, filled from a GeneralOptions object.
 * The constructor and Update run the same copy step, so one model can be refreshed in place when
 * the options change. Handlers in the package and the logger react to its PropertyChanged events
 * for TextColor and RecordLogsOpen.
 */
using GitLineCodeLens.Options;
using GitLineCodeLens.Properties;
using GitLineCodeLens.Themes;

namespace GitLineCodeLens.Models
{
    internal class GeneralOptionsModel : BaseModel
    {
        public GeneralOptionsModel(GeneralOptions options)
        {
            OnlyUpdate(options);
        }

        public ModelProperty<bool> ButtomSideDisplay => GetProperty<ModelProperty<bool>>();
        public ModelProperty<bool> ShowDetail => GetProperty<ModelProperty<bool>>();

        public ModelProperty<double> FloatingTextOpacity => GetProperty<ModelProperty<double>>();

        public ModelProperty<bool> FloatingDisplay => GetProperty<ModelProperty<bool>>();
        public ModelProperty<bool> FloatingDisplayAnimate => GetProperty<ModelProperty<bool>>();
        public ModelProperty<bool> ShowAvatarInLine => GetProperty<ModelProperty<bool>>();
        public ModelProperty<double> AvatarOpacity => GetProperty<ModelProperty<double>>();
        public ModelProperty<string> Format => GetProperty<ModelProperty<string>>();
        public ModelProperty<string> ButtomFormat => GetProperty<ModelProperty<string>>();

        public ModelProperty<bool> RecordLogsOpen => GetProperty<ModelProperty<bool>>();

        public ModelProperty<string> CustomAvatarSource => GetProperty<ModelProperty<string>>();

        public ModelProperty<string> PersonalAccessTokens => GetProperty<ModelProperty<string>>();

        public ModelProperty<bool> UncommitHide => GetProperty<ModelProperty<bool>>();

        public ModelProperty<bool> IgnoreTrimWhiteSpace => GetProperty<ModelProperty<bool>>();

        public NullableColorProperty TextColor => GetProperty<NullableColorProperty>();

        /// <summary>
        /// Copies each option into its property's Value one at a time, so a new setting needs both
        /// a property above and a line here.
        /// </summary>
        private void OnlyUpdate(GeneralOptions options)
        {
            ButtomSideDisplay.Value = options.ButtomSideDisplay;
            ShowDetail.Value = options.ShowDetail;
            FloatingTextOpacity.Value = options.FloatingTextOpacity;
            FloatingDisplay.Value = options.FloatingDisplay;
            FloatingDisplayAnimate.Value = options.FloatingDisplayAnimate;
            ShowAvatarInLine.Value = options.ShowAvatarInLine;
            AvatarOpacity.Value = options.AvatarOpacity;
            Format.Value = options.Format;
            ButtomFormat.Value = options.ButtomFormat;
            // RecordLogsOpen is set to false rather than read from options, so it is off after
            // construction and after every Update.
            RecordLogsOpen.Value = false;
            CustomAvatarSource.Value = options.CustomAvatarSource;
            PersonalAccessTokens.Value = options.PersonalAccessTokens;
            UncommitHide.Value = options.UncommitHide;
            IgnoreTrimWhiteSpace.Value = options.IgnoreTrimWhiteSpace;

            // A null TextColor stays null; otherwise it is rebuilt channel by channel, so A=255,
            // R=0, G=128, B=0 gives the same opaque green as a WPF color.
            if (options.TextColor == null)
            {
                TextColor.Value = null;
            }
            else
            {
                TextColor.Value = System.Windows.Media.Color.FromArgb(options.TextColor.Value.A, options.TextColor.Value.R, options.TextColor.Value.G, options.TextColor.Value.B);
            }
        }

        /// <summary>
        /// Public refresh point, identical to construction, including the reset of RecordLogsOpen.
        /// </summary>
        public void Update(GeneralOptions options)
        {
            OnlyUpdate(options);
        }
    }
}
