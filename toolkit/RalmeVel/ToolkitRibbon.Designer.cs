using Microsoft.Office.Tools.Ribbon;

namespace RalmeVel
{
    /// <summary>The ribbon's controls, as the ribbon designer declares them; InitializeComponent creates them.</summary>
    public partial class ToolkitRibbon
    {
        internal RibbonButton newVersionFlagButton;
        internal RibbonButton restartButton;
        internal RibbonButton findAModelButton;
        internal RibbonButton insertFormulasButton;
        internal RibbonButton buildTableButton;
        internal RibbonButton refreshFormulasButton;
        internal RibbonButton updateModelDataButton;
        internal RibbonButton insertPeriodsButton;
        internal RibbonMenu insertTemplateMenu;
        internal RibbonButton fullModelUpdateButton;
        internal RibbonButton cancelFullModelUpdateButton;
        internal RibbonButton fullModelUpdateSettingsButton;
        internal RibbonButton removeHighlightsButton;
        internal RibbonButton auditSourcesButton;
        internal RibbonButton contactSupportButton;
        internal RibbonButton helpCenterButton;
        internal RibbonMenu staffMenu;
        internal RibbonButton staffOfflineUpdateButton;
        internal RibbonButton staffOpenLogsFolderButton;
        internal RibbonButton staffChangeLogButton;
        internal RibbonButton staffCheckForAddinUpdatesButton;
        internal RibbonSplitButton accountMenu;
        internal RibbonButton signInOutButton;
        internal RibbonMenu insertCustomTemplateSubMenu;
    }
}
