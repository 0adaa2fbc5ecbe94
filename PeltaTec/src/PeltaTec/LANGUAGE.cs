namespace PeltaTec
{
    /// <summary>
    /// Unit language codes as held in Global1.mLang. The code keys calibrations in hundredths,
    /// decimal doses and the higher dry weight limit on code 8 (MainWindow.Language.eNG_US), and
    /// FlowRates, LevelMode and DryWeight make those same choices under these names.
    /// </summary>
    public enum LANGUAGE : byte
    {
        EN_UK = 8,
        DE = 8
    }
}
