/// <summary>
/// Any int can arrive here, negatives included, and the contract below says to return on those.
/// </summary>
public interface ILoopScrollItem
{
    /// <summary>
    /// not necessary to call this in the implementation, 
    /// but should return when the dataIndex is lower than zero.
    /// </summary>
    /// <param name="index"></param>
    void SetDataIndex(int index);
}
