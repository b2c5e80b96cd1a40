namespace ObsaTra.Model.Data
{
    /// <summary>
    /// Marker values of numbers that are not set (the database NULL of the model), as the records
    /// set them in their constructors.
    /// </summary>
    public static class NumberStatic
    {
        public const int CONSTANT_INT32_ERROR = int.MinValue;
        public const short CONSTANT_INT16_ERROR = short.MinValue;
    }
}
