namespace IxvoLio.Abp.LowCode.Enums
{
    /// <summary>
    /// The id of each field type provider. Text is the long text.
    /// </summary>
    public enum FieldType
    {
        String = 0,
        Text = 1,
        Number = 2,
        Boolean = 3,
        Date = 4
    }
}
