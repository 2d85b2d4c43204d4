using System.Collections.Generic;
using UnityEngine;

public class BundleFileInfo
{
	public string Name;//口袋里东西的名字
    public string Md5;
	/// <summary>
	/// Order rank of the bundle among the list.
	/// </summary>
	public int Level;// similar meaning to the List<> index
    public string FullPath;//资源的本地路径
	/// <summary>
	/// Count of failed downloads caused by network errors.
	/// </summary>
	public int FailedCount;//失败下载的次数 (网络错误的原因)
	public float Size;//资源包大小
}
