/*
 * Content kinds 0 to 8, where None (0) is the zero value.
 */
namespace DalnoDex.Core.Models.Examination
{
    public enum StatementType
    {
        None = 0,
        Text = 1,
        Image = 2,
        Video = 3,
        Audio = 4,
        Movie = 5,
        Input = 6,
        DragInput = 7,
        DragCard = 8,
    }
}
