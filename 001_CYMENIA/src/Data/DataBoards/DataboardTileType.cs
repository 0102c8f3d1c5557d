/*
 * Kinds of tile a data board holds; Empty is the zero default.
 */
namespace CYMENIA.Data.DataBoards
{
    public enum DataboardTileType
    {
        Empty,
        Label,
        Plot,
        TrainerTarget,
        TrainerControl,
        TrainerSync
    }
}
