/// <summary>
/// INCREMENT is 0, so an unset value means INCREMENT.
/// </summary>
public enum PoolInflationType
{
    /// <summary>
    /// Pool的容量自增为当前值加上<see cref="PoolManager.poolIncreaseCount"/>
    /// </summary>
    INCREMENT,
    /// <summary>
    /// Pool的容量增至两倍。
    /// </summary>
    DOUBLE
}
