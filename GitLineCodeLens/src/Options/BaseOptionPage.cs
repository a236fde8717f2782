using Microsoft.VisualStudio.Shell;

namespace GitLineCodeLens.Options
{
    /// <summary>
    /// Handles the generic work for interacting with the VS Settings Manager,
    /// provides the settings object to the property grid, and persists changes
    /// to the store.
    /// </summary>
    /// <typeparam name="T">The concrete type of the settings</typeparam>
    internal class BaseOptionPage<T> : DialogPage
        where T : BaseOptionModel<T>, new()
    {
        private BaseOptionModel<T> _model;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseOptionPage{T}"/> class.
        /// </summary>
        public BaseOptionPage()
        {
            // Blocks during construction until the copy is loaded from the settings store.
            _model = ThreadHelper.JoinableTaskFactory.Run(BaseOptionModel<T>.CreateAsync);
        }

        /// <summary>
        /// Gets the object that should be exposed to the Visual Studio automation object.
        /// </summary>
        public override object AutomationObject => _model;

        /// <summary>
        /// Called when the dialog is opened by the user.  At this point any stored settings should be persisted to the UI.
        /// </summary>
        public override void LoadSettingsFromStorage()
        {
            _model.Load();
        }

        /// <summary>
        /// Called when the dialog is closed by the user and the Apply method hasn't been called.
        /// </summary>
        public override void SaveSettingsToStorage()
        {
            _model.Save();
        }
    }
}
