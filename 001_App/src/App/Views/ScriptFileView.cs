using System;
using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CyviTra.Common;
using CyviTra.Scripting.ScriptParameters;
using CyviTra.UI.Generic;
using App.Views2;
using Views;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using static CyviTra.Common.Localise_String_Classes;

namespace App.Views
{
	public class ScriptFileView : Avalonia.Controls.UserControl
	{
        public ScriptSource Script;
        public Action<ScriptSource> OnSelected;
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        internal global::Avalonia.Controls.TextBlock FileNameText;
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        internal global::Avalonia.Controls.TextBlock InfoText;
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        internal global::Avalonia.Controls.TextBlock ModifiedText;
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        internal global::Views.ScriptEditorControl CodeEditor;
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        internal global::Avalonia.Controls.Button SelectButton;
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        internal global::Avalonia.Controls.Button ActionButton;
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        internal global::Avalonia.Controls.Button RunButton;
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        internal global::Avalonia.Controls.Button EditButton;
        public ScriptFileView(ScriptSource script, Action<ScriptSource> onSelected = null)
        {
            Script = script;
            OnSelected = onSelected;

            this.InitializeComponent(true);
            FileInfo fileInfo = new FileInfo(script.ScriptName);
            FileNameText.Text = NameNormalizer.A(fileInfo.Name, Localisable_Strings.Script_BasePath);
            InfoText.Text = script.GetScriptContent();
            CodeEditor.editor.WordWrap = false;
            CodeEditor.SetEditorText(fileInfo.Exists ? File.ReadAllText(fileInfo.FullName) : Localisable_Strings.Script_NotFound);
            ModifiedText.Text = fileInfo.LastWriteTime.ToString(Localisable_Strings.Script_TimeStampFormat);

            UpdateButtons();
            MainWindow.Instance.ProModule.AddScanCompleted(new EventHandler(OnScriptsChanged));
        }

        public void UpdateButtons()
        {
            RunButton.IsVisible = MainWindow.Instance.ProModule.Runner.GetParameters(Script.GetScriptContent(), ScriptParameterCondition.Configuration).Count > 0;
            SelectButton.IsVisible = OnSelected != null;
            ActionButton.IsVisible = !RunButton.IsVisible || !SelectButton.IsVisible;
        }

        private void OnOpenClick(object? sender, RoutedEventArgs e)
        {
            MainWindow.Instance.MainTabs.SelectedIndex = 4;
            ScriptExplorerView.Instance.Workspace.Open(new FileInfo(Script.ScriptName));

            MainWindow.Instance.ShowAndActivate();
        }

		private void OnSelectClick(object? sender, RoutedEventArgs e)
		{
		    OnSelected?.Invoke(Script);
		}

		private void OnDeleteClick(object? sender, RoutedEventArgs e)
		{
			ScriptExplorerView.Instance.ConfirmDeleteFile(new FileInfo(Script.ScriptName));
		}

		private void OnConfigureClick(object sender, RoutedEventArgs e)
		{
			string scriptPath = Script.GetScriptContent();
			if (MainWindow.Instance.ProModule.Runner.GetParameters(scriptPath, ScriptParameterCondition.Configuration).Count == 0)
			{
				MessageBoxWindow.Create(Localisable_Strings.Parameter_ScriptHasNoParameters, Localisable_Strings.Parameter_ScriptParameterNotNeeded, new MessageBoxResult[] { MessageBoxResult.Ok }, (Action<MessageBoxResult>)null);
                return;
            }
            new ScriptParameterDialog(Localisable_Strings.Script_Title + scriptPath, scriptPath).ShowWindow();
		}
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
            global::Avalonia.Controls.INameScope nameScope = global::Avalonia.Controls.NameScopeExtensions.FindNameScope(this);
            FileNameText = nameScope != null ? global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.TextBlock>(nameScope, "txtStatusHeader") : null;
            InfoText = nameScope != null ? global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.TextBlock>(nameScope, "txtPath") : null;
            ModifiedText = nameScope != null ? global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.TextBlock>(nameScope, "txtTimestamp") : null;
            CodeEditor = nameScope != null ? global::Avalonia.Controls.NameScopeExtensions.Find<global::Views.ScriptEditorControl>(nameScope, "ScriptContent") : null;
            SelectButton = nameScope != null ? global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.Button>(nameScope, "btnConfigure") : null;
            ActionButton = nameScope != null ? global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.Button>(nameScope, "bEdit") : null;
            RunButton = nameScope != null ? global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.Button>(nameScope, "bDelete") : null;
            EditButton = nameScope != null ? global::Avalonia.Controls.NameScopeExtensions.Find<global::Avalonia.Controls.Button>(nameScope, "bTextMode") : null;
        }
        private void OnScriptsChanged(object? s, EventArgs d) => UpdateButtons();
    }
}
