namespace UnattendUtils.Components
{
    /// <summary>
    /// Compares a property value with a string.
    /// </summary>
    public interface IPropertyValue
    {
        /// <summary>
        /// Implementations compare their own Description with value.
        /// </summary>
        bool IsEqual(string value);
    }
}
