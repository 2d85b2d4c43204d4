/*
 * Data holders: TrackDataList carries a list of TrackData records with a key, last login time and
 * coin record, and each record holds a byte payload, guid, retry counters, post time, table and
 * key.
 */
using System;
using System.Collections.Generic;

public class TrackDataList {
	public TrackDataList() {
		List = new List<TrackData>();
	}
	public List<TrackData> List { get; set; }
	public string MyKey {get;set;}
	public DateTime LastLogin {get;set;} 
	public string CoinRecord {get;set;}
}

public class TrackData {
	public TrackData() {

	}
    public byte[] form { get; set; }

    public string guid { get; set; }

    public int retryCount { get; set; }
    public int retryMaxCount { get; set; }

    public DateTime PostTime { get; set; }
    public string table { get; set; }
    public string key { get; set; }
}
