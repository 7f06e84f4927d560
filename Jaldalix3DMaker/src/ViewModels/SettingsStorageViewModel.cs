/*
 * View model for choosing, adding, deleting and resetting named settings kept by an
 * ISettingsStorage. SettingsNames mirrors the stored names. Assigning SelectedSettingsName loads
 * those settings and posts a status message, so every selection change reloads from storage,
 * including the changes made by add and delete. The new-name field is checked through
 * IDataErrorInfo, and that check gates the add command. When ClosingToken arrives, the selected
 * settings are saved under their name and the name is remembered in the application settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Jaldalix._3DMaker.Helpers;
using Jaldalix._3DMaker.Models.Settings;
using Jaldalix._3DMaker.Properties;
using Jaldalix._3DMaker.ValidationRules;
using SimpleMvvmToolkit;

namespace Jaldalix._3DMaker.ViewModels
{
    public class SettingsStorageViewModel : ViewModelBase<SettingsStorageViewModel>, IDataErrorInfo
    {
        private readonly ISettingsStorage _settingsStorage;

        public ObservableCollection<string> SettingsNames { get; set; }

        private string _selectedSettingsName;

        public string SelectedSettingsName 
        {
            get
            {
                return _selectedSettingsName;
            }
            set 
            {
                   _selectedSettingsName = value;
                   // There is no equality check, so assigning the same name again reloads it and
                   // repeats the status message.
                   _settingsStorage.LoadSettings(_selectedSettingsName);

                   SetCommonStatusMessage(Resources.SettingsLoadedMessage);

                   NotifyPropertyChanged(m => m.SelectedSettingsName);
            }
        }

        private string _newSettingsName;

        public string NewSettingsName
        {
            get
            {
                return _newSettingsName;
            }
            set
            {
                _newSettingsName = value;
                NotifyPropertyChanged(m => m.NewSettingsName);
            }
        }


        public bool CanDeleteSettings
        {
            get
            {
                // At least one entry must remain, because DeleteSettings selects SettingsNames[0]
                // afterwards.
                return SettingsNames.Count > 1;
            }
        }
        public SettingsStorageViewModel(ISettingsStorage settingsStorage)
        {
            _settingsStorage = settingsStorage;
            SettingsNames = new ObservableCollection<string>(_settingsStorage.GetSettingsNames());
            // With no stored settings, a set named UserSettings is saved from the current values.
            // This guarantees that SettingsNames[0] exists below.
            if (SettingsNames.Count == 0)
            {
                NewSettingsName = "UserSettings";
                AddNewSettings();
            }

            // The name remembered on closing is restored if it still exists; otherwise the first
            // name is used. Either way the setter loads it.
            SelectedSettingsName = SettingsNames.Contains(Properties.Settings.Default.LastSettingsName)
                                       ? Properties.Settings.Default.LastSettingsName
                                       : SettingsNames[0];

            // The handler ignores its arguments and always saves.
            RegisterToReceiveMessages("ClosingToken", (object sender, NotificationEventArgs<bool,bool> args) => SaveSettingsBeforeClosing());
        }

        private ICommand _addNewSettingsCommand;
        public ICommand AddNewSettingsCommand
        {
            get
            {
                // Adding is enabled only while the new name passes
                // DigitsAndLettersOnlyValidationRule, that is, while Error is null or empty.
                return _addNewSettingsCommand = _addNewSettingsCommand 
                    ?? new AutoCanExecuteCommandWrapper(new DelegateCommand(
                       ()=> AddNewSettings(),
                       ()=> string.IsNullOrEmpty(Error)));
            }
        }

        private ICommand _resetToDefaultSettingsCommand;
        public ICommand ResetToDefaultSettingsCommand
        {
            get
            {
                return _resetToDefaultSettingsCommand = _resetToDefaultSettingsCommand
                    ?? new AutoCanExecuteCommandWrapper(new DelegateCommand(
                       ()=> ResetToDefaultSettings()));
            }
        }

        private ICommand _deleteSettingsCommand;
        public ICommand DeleteSettingsCommand
        {
            get
            {
                return _deleteSettingsCommand = _deleteSettingsCommand
                    ?? new AutoCanExecuteCommandWrapper(new DelegateCommand(
                       ()=> DeleteSettings(),
                       ()=> CanDeleteSettings));
            }
        }

        private void DeleteSettings()
        {
            // The stored entry is deleted before the name is removed from the list. The first
            // remaining name is then selected and loaded, and the command's predicate ensures one
            // remains.
            _settingsStorage.DeleteSettings(SelectedSettingsName);
            SettingsNames.Remove(SelectedSettingsName);
            SelectedSettingsName = SettingsNames[0];
        }

        private void ResetToDefaultSettings()
        {
            // SelectedSettingsName is left as it is, so the closing handler later saves under that
            // name.
            _settingsStorage.LoadDefaultSettings();
            SetCommonStatusMessage(Resources.DefaultSettingsLoadedMessage);
        }

        private void SaveSettingsBeforeClosing()
        {
            // The name is recorded before Properties.Settings.Default.Save persists it, so the
            // next start can select it again.
            Properties.Settings.Default.LastSettingsName = SelectedSettingsName;
            _settingsStorage.SaveSettings(SelectedSettingsName);
            Properties.Settings.Default.Save();
        }

        private void AddNewSettings()
        {
                _settingsStorage.SaveSettings(NewSettingsName);

                // A name already in the list is not added twice. The current settings are still
                // saved under it, and the name is selected, which reloads it.
                if(!SettingsNames.Contains(NewSettingsName)) SettingsNames.Add(NewSettingsName);

                SelectedSettingsName = NewSettingsName;
                NewSettingsName = string.Empty;
        }

        private void SetCommonStatusMessage(string value)
        {
            SendMessage("CommonStatusMessageToken", new NotificationEventArgs(value));
        }

        [Localizable(false)]
        private string ValidationErrorMessage(string propertyName)
        {
            // Only NewSettingsName is validated; any other name passed to the indexer throws
            // ApplicationException.
            if (propertyName == "NewSettingsName")
                return ValidateToMessage(NewSettingsName, new DigitsAndLettersOnlyValidationRule());
            else
                throw new ApplicationException("Can't validate incorrect property name");
        }

        private string ValidateToMessage(object value, ValidationRule validationRule )
        {
            var validationResult = validationRule.Validate(value, System.Globalization.CultureInfo.CurrentCulture);
            // A passing result has a null ErrorContent, which IDataErrorInfo treats as no error.
            return (string) validationResult.ErrorContent;
        }

        public string this[string propertyName]
        {
            get { return ValidationErrorMessage(propertyName); }
        }

        public string Error
        {
            // Reports the same check as the indexer gives for NewSettingsName, so the object
            // counts as invalid exactly when the new name is.
            get { return ValidationErrorMessage("NewSettingsName"); }
        }
    }
}
