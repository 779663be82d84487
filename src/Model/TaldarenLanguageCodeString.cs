namespace Step.Model
{
    /// <summary>
    /// Culture names of the languages the machine's panel offers.
    /// </summary>
    public enum TaldarenLanguageCodeString
    {
        it
    }
}
