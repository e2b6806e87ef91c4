/*
 * The generic base behind a rule manager screen over one TRule list kept in the config. Rules
 * holds view models built from that list, Rule is the copy being edited, and the commands save,
 * delete, import and export. Subclasses supply the config list, the conversions, the ids and the
 * server calls through the abstract members. Each change goes to the server first, and only the
 * server's answer updates the config list, which is then saved and rebuilt into Rules. IsActive,
 * and Message during import, mark the busy state.
 */
using BelsaZo.Services.Interfaces;
using GalaSoft.MvvmLight.Command;
using RalbeTec.Core.Exceptions;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Helpers.Factory;
using RalbeTec.Core.Services.Interface;
using ValmeMex.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BelsaZo.ViewModel.Settings
{
    /// <summary>
    /// Shared part of the two rule managers (FDRViewModel, EmailSenderRuleViewModel): list,
    /// create, update, delete, CSV import and export of one kind of rule. The server is updated
    /// first; the config list follows and is saved.
    /// </summary>
    public abstract class RuleManagerViewModel<TModel, TRule> : ConfigModelBase where TModel : class where TRule : class
    {
        /// <summary>
        /// Protected so that subclasses can show their own prompts, such as FDRViewModel's
        /// duplicate dialog.
        /// </summary>
        protected IMessageBoxService MessageBoxService;
        private IOpenFileDialogService _openFileDialogService;
        private IOpenSaveFileDialogService _openSaveFileDialogService;
        private TModel _selectedRule;
        private TModel _rule;

        /// <summary>
        /// RefreshCollection rebuilds this whole list, and each model is wired to
        /// SelectionChangeHandler, so checking an item re-queries DeleteCommand.
        /// </summary>
        public ObservableCollection<TModel> Rules { get; set; }

        /// <summary>
        /// Picking a rule loads a copy of it into the edit fields, so the list is unchanged until
        /// Save succeeds.
        /// </summary>
        public TModel SelectedRule
        {
            get => _selectedRule;
            set
            {
                _selectedRule = value;
                RaisePropertyChanged(() => SelectedRule);
                // The rule is looked up by id in the config, not in Rules, and built with no
                // selection handler, so checks on the copy leave DeleteCommand alone. If the id is
                // no longer in the config, editing starts a blank rule.
                Rule = value == null ? NewRule() : ToModels(ConfigRules.Where(t => RuleId(t) == ModelId(value)).ToList(), null).FirstOrDefault() ?? NewRule();
            }
        }

        /// <summary>
        /// The rule being edited; Id 0 creates a new rule.
        /// </summary>
        public TModel Rule
        {
            get => _rule;
            set
            {
                _rule = value;
                RaisePropertyChanged(() => Rule);
            }
        }

        public RelayCommand NewCommand { get; private set; }
        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand DeleteCommand { get; private set; }
        public RelayCommand ImportCommand { get; private set; }
        public RelayCommand ExportCommand { get; private set; }

        protected RuleManagerViewModel(IConfigService configService,
                                       IMessageBoxService messageBoxService,
                                       IOpenFileDialogService openFileDialogService,
                                       IOpenSaveFileDialogService openSaveFileDialogService)
        {
            MessageBoxService = messageBoxService;
            _openFileDialogService = openFileDialogService;
            _openSaveFileDialogService = openSaveFileDialogService;
            ConfigService = configService;
            Rules = new ObservableCollection<TModel>();
            // This calls the abstract NewRule from the base constructor, before any subclass
            // constructor body runs, so a NewRule override must not use subclass fields.
            Rule = NewRule();

            // Clearing the selection puts a fresh blank rule into the edit fields through the
            // SelectedRule setter.
            NewCommand = new RelayCommand(() => SelectedRule = null);
            SaveCommand = new RelayCommand(ExecuteSaveCommand);
            // The command is enabled while any listed rule is checked. The checks, not
            // SelectedRule, decide what gets deleted.
            DeleteCommand = new RelayCommand(ExecuteDeleteCommand, () => Rules.Any(IsSelected));
            ImportCommand = new RelayCommand(ExecuteImportCommand);
            ExportCommand = new RelayCommand(ExecuteExportCommand);
        }

        /// <summary>
        /// ConfigRules must return the live config list, because this class clears it, adds to it
        /// and replaces items in place before SaveConfig stores it.
        /// </summary>
        protected abstract List<TRule> ConfigRules { get; }
        protected abstract List<TModel> ToModels(List<TRule> rules, EventHandler handler);
        protected abstract TModel NewRule();
        protected abstract TRule ToRule(TModel model);
        protected abstract int ModelId(TModel model);
        protected abstract bool IsSelected(TModel model);
        protected abstract int RuleId(TRule rule);
        protected abstract Task<List<TRule>> GetRulesAsync();
        protected abstract Task<TRule> CreateUpdateAsync(TRule rule);
        protected abstract Task<bool> DeleteAsync(List<int> ids);
        protected abstract void WriteErrorLog(List<TRule> rules, string errorFile, bool append);

        /// <summary>
        /// Shows the rules held in the config at once, then replaces them with the server's list.
        /// A failed fetch is only logged and the config rules stay.
        /// </summary>
        protected async void LoadRules()
        {
            // The config rules are shown before the fetch starts, so the list appears without
            // waiting for the server.
            RefreshCollection();
            IsActive = true;
            try
            {
                var rules = await GetRulesAsync();
                // The list is cleared and refilled only after the fetch returns. A failed fetch
                // leaves the config untouched.
                ConfigRules.Clear();
                ConfigRules.AddRange(rules);
                ConfigService.SaveConfig();
                RefreshCollection();
            }
            catch (Exception ex)
            {
                Logger.LogError("ERROR in getting rules", ex);
            }
            // The busy flag is reset after the catch, so it is cleared on both paths.
            IsActive = false;
        }

        private void RefreshCollection()
        {
            Rules.Clear();
            foreach (var rule in ToModels(ConfigRules, SelectionChangeHandler))
            {
                Rules.Add(rule);
            }
            // Rebuilding clears the selection, which also resets Rule to a blank one, so after any
            // save, delete, import or reload the edit fields start empty.
            SelectedRule = null;
            DeleteCommand.RaiseCanExecuteChanged();
        }

        private void SelectionChangeHandler(object sender, EventArgs e)
        {
            DeleteCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns false to stop the save.
        /// </summary>
        protected virtual bool ConfirmSave(TRule rule)
        {
            return true;
        }

        public async void ExecuteSaveCommand()
        {
            Logger.LogInfo("ExecuteSaveCommand");
            // The model is converted before ConfirmSave so that the check can change the rule
            // itself, as FDRViewModel does with the Id.
            var rule = ToRule(Rule);
            if (!ConfirmSave(rule)) return;

            IsActive = true;
            try
            {
                // The rule the server returns goes into the config, not the local one, so whatever
                // Id the server gives decides between replacing and adding.
                UpdateConfigRule(await CreateUpdateAsync(rule));
                ConfigService.SaveConfig();
                RefreshCollection();
            }
            catch (Exception ex)
            {
                // On failure, neither the config nor the edit fields change, so the same Save can
                // simply be retried.
                MessageBoxService.ShowMessage("ERROR in saving rule: " + ex.Message, "Ralbetec", MessageBoxType.Error);
                Logger.LogError("ERROR in saving rule", ex);
            }
            IsActive = false;
        }

        /// <summary>
        /// Deletes the checked rules in one call.
        /// </summary>
        public async void ExecuteDeleteCommand()
        {
            // The ids are collected before the prompt. With none checked, the command is already
            // disabled.
            var ids = Rules.Where(IsSelected).Select(ModelId).ToList();
            var res = MessageBoxService.ShowMessage("Are you sure you want to delete the selected rules?", "Ralbetec", MessageBoxType.Question);
            // Anything other than a true answer cancels the delete.
            if (res != true) return;

            IsActive = true;
            try
            {
                // The config is pruned only when the server reports success. A false result leaves
                // both lists as they were.
                if (await DeleteAsync(ids))
                {
                    ConfigRules.RemoveAll(t => ids.Contains(RuleId(t)));
                    ConfigService.SaveConfig();
                    RefreshCollection();
                }
                else
                {
                    MessageBoxService.ShowMessage("FAILED to delete rules", "Ralbetec", MessageBoxType.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBoxService.ShowMessage("ERROR in deleting rules: " + ex.Message, "Ralbetec", MessageBoxType.Error);
                Logger.LogError("ERROR in deleting rules", ex);
            }
            IsActive = false;
        }

        /// <summary>
        /// Lines the importer rejects are already in its error file. Rules whose id the server does
        /// not know are added to the same file ("name-error.log" next to the CSV).
        /// </summary>
        public async void ExecuteImportCommand()
        {
            var path = _openFileDialogService.OpenFileDialog();
            if (string.IsNullOrEmpty(path)) return;

            Logger.LogInfo("ExecuteImportCommand: " + path);
            IsActive = true;
            Message = "Importing rules. Please wait...";
            try
            {
                // The factory picks the CSV importer for TRule. The accepted rules are then sent
                // to the server one at a time.
                var importInfo = CsvImporterFactory.GetCsvImporter<TRule>().ImportFromCsv(path, Config);
                var notFound = new List<TRule>();
                foreach (var rule in importInfo.Rules)
                {
                    // Only RuleNotFoundException is handled per rule. Any other exception ends the
                    // loop in the outer catch, where rules already sent stay on the server and the
                    // config changes made so far stay in memory without SaveConfig.
                    try
                    {
                        UpdateConfigRule(await CreateUpdateAsync(rule));
                    }
                    catch (RuleNotFoundException ex)
                    {
                        Logger.LogError("Rule not found: " + RuleId(rule), ex);
                        notFound.Add(rule);
                    }
                }
                ConfigService.SaveConfig();
                RefreshCollection();

                // When the importer wrote its own error file, the missing rules go into that same
                // file. Otherwise, importing "rules.csv" writes them to "rules-error.log" in the
                // CSV's folder.
                var errorFile = importInfo.HasErrors ? importInfo.ErrorFilePath : Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "-error.log");
                if (notFound.Count > 0)
                {
                    // Append is true only when the importer already wrote to the file, so its
                    // entries are kept.
                    WriteErrorLog(notFound, errorFile, importInfo.HasErrors);
                }
                if (importInfo.HasErrors || notFound.Count > 0)
                    MessageBoxService.ShowMessage("Some rules could not be imported. See the error log: " + errorFile, "Ralbetec", MessageBoxType.Error);
                else
                    MessageBoxService.ShowMessage(importInfo.Rules.Count + " rules imported.", "Ralbetec", MessageBoxType.Information);
            }
            catch (Exception ex)
            {
                MessageBoxService.ShowMessage("ERROR in importing rules: " + ex.Message, "Ralbetec", MessageBoxType.Error);
                Logger.LogError("ERROR in importing rules", ex);
            }
            IsActive = false;
            Message = "";
        }

        public void ExecuteExportCommand()
        {
            var path = _openSaveFileDialogService.OpenSaveFileDialog();
            if (string.IsNullOrEmpty(path)) return;
            try
            {
                // Exports the config list, not the Rules view models. FileHelpers writes one
                // record per rule and needs TRule to be marked as a record class.
                new FileHelpers.FileHelperEngine<TRule>().WriteFile(path, ConfigRules);
                MessageBoxService.ShowMessage("Rules exported to " + path, "Ralbetec", MessageBoxType.Information);
            }
            catch (Exception ex)
            {
                MessageBoxService.ShowMessage("ERROR in exporting rules: " + ex.Message, "Ralbetec", MessageBoxType.Error);
                Logger.LogError("ERROR in exporting rules", ex);
            }
        }

        /// <summary>
        /// Replaces the config rule with the same id, or adds the rule when it is new.
        /// </summary>
        private void UpdateConfigRule(TRule rule)
        {
            // For example, with config ids 3 and 5, a returned rule with Id 5 replaces the entry
            // at index 1, and one with Id 8 is appended.
            var index = ConfigRules.FindIndex(t => RuleId(t) == RuleId(rule));
            if (index >= 0)
                ConfigRules[index] = rule;
            else
                ConfigRules.Add(rule);
        }
    }
}
