namespace Solrenor.Controls
{
    /// <summary>
    /// Edits the rule that ends daylight saving; the same editor as DST_start_selection, reporting
    /// under the ldt_off objects.
    /// </summary>
    class DST_end_selection : DST_start_selection
    {
        public DST_end_selection()
            : base("localtime.ldt_off")
        {
            Name = "DST_end_selection";
        }
    }
}
