namespace DalnoDex.Common.Behaviors
{
    /// <summary>
    /// Owner type of the attached PlaceHolderText property, which PlaceHolderTextBox registers and
    /// handles (PlaceHolderTextBox.GetPlaceHolderText / SetPlaceHolderText).
    /// </summary>
    public static class PlaceHolderBehavior
    {
    }
}
