/*
 * Fixed strings of the views: the separators of key-combination text, and the texts, resource keys
 * and icon paths of the modifier rows, each held under its own name.
 */
namespace App.Views2
{
    public static class Constants
    {
        public const string PLUS = "+";
        public const string SPACE = " ";
        public const string EMPTY = "";

        public const string ModifierControlXamlParameterlessConstructor = nameof(ModifierControlXamlParameterlessConstructor);
        public const string NoDescriptionToolTip = nameof(NoDescriptionToolTip);
        public const string WhatToUseModifierToolTip = nameof(WhatToUseModifierToolTip);
        public const string DeleteModifierConfirmationTitle = nameof(DeleteModifierConfirmationTitle);
        public const string DeleteModifierConfirmation = nameof(DeleteModifierConfirmation);
        public const string ModifierSettingsWindowTitle = nameof(ModifierSettingsWindowTitle);
        public const string DragAndDropModifierText = nameof(DragAndDropModifierText);
        public const string CompressIcon = nameof(CompressIcon);
        public const string ExpandIcon = nameof(ExpandIcon);
        public const string ObscuredByFillColor = nameof(ObscuredByFillColor);
        public const string DefaultBorderColor = nameof(DefaultBorderColor);
        public const string MainTextColor = nameof(MainTextColor);
        public const string ModifierLineColor = nameof(ModifierLineColor);
    }
}
