/*
 * Fetches plane configs over HTTP and caches them by url, and reads named spawn points from a
 * bundled JSON text asset. Ids passed to LoadPlanes are queued, and Update sends one list request
 * at a time. Each reply's entries are merged into configDict, where PlaneCreator and PlaneSpawner
 * poll for them via GetConfig. Only one instance survives scene loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class PlaneLoader : Singleton<PlaneLoader> {

	/// <summary>
	/// Placeholders: {0} and {2} both take Constants.version, {1} the plane id, {3} a full flag.
	/// </summary>
	const string GET_PLANES = "http://www.planes-service.example/lift/{0}/getplanes.php?id={1}&version={2}&full={3}";
	const string GET_PLANE = "http://www.planes-service.example/lift/planes/{0}.txt";
	public TextAsset spawnText;
	
	public bool isReady;
	
	WWW listWWW;
	WWW planeWWW;
	
	public Dictionary<string, SpawnPoint> spDict = new Dictionary<string, SpawnPoint>();
	public Dictionary<string, PlaneConfig> configDict = new Dictionary<string, PlaneConfig>();
	
	public Queue<string> planesQueue = new Queue<string>();	// queue of planes to load next frame
	string currentPlane = string.Empty;
	
	void Awake()
	{
		// The first loader persists across scenes; any later duplicate destroys itself before
		// loading spawn points.
		if(instance == null)
		{
	        DontDestroyOnLoad(this.gameObject);
			PlaneLoader loader = Instance;
		}
	    else
		{
	        DestroyImmediate(this.gameObject);
			return;
		}
		
		LoadSpawnPoints();
	}
	
	// Update is called once per frame
	void Update () {
		UpdatePlanes();
		
	}
	
	public void LoadPlanes(string id)
	{
		// Skips ids already waiting and ids whose config text is already held; an id known only
		// from a list entry without config text is still fetched.
		if (!planesQueue.Contains(id))
		{
			if (!configDict.ContainsKey(id) || configDict[id].config == string.Empty)
			{
				Debug.Log("Planeloader: Queuing '" + id + "'");
				planesQueue.Enqueue(id);
			}
		}
	}
	
	void UpdatePlanes()
	{
		// process the returned plane web request
		if (listWWW != null && listWWW.isDone)
		{
			if (listWWW.error == null)
			{
				JSONNode res = JSON.Parse(listWWW.text);
				JSONArray result = res.AsArray;
				int count = result.Count;
				for (int i = 0; i < count; i++)
				{					
					JSONNode node = result[i];
					string url = node["url"];
					PlaneConfig config = null;
					
					// main copy the config if we have it already
					if (configDict.ContainsKey(url))
					{
						config = configDict[url];
					}
					// otherwise make a new one
					else
					{
						config = new PlaneConfig();
					}

					config.url = node["url"];
					config.name = node["name"];
					config.author = node["author"];
					config.isPublished = node["public"].AsInt == 1 ? true : false;
					// Entries merge into existing configs by url, so a reply without config text
					// updates name, author and published state but keeps previously loaded config
					// text, dbid and notes.
					if (node["config"] != null && node["config"] != string.Empty)
					{
						config.config = node["config"];
						config.dbid = node["dbid"].AsInt;
						config.notes = node["notes"];
					}
					SetConfig(node["url"], config);
					Debug.Log("PlaneLoader loaded: " + config.name);
				}
						
				// isReady is set only after a successful reply; errors are logged and the queue
				// moves on.
				isReady = true;
			}
			else
			{
				Debug.Log("PlaneLoader www error: " + listWWW.error + " : " + listWWW.url);
			}
			
			// Clearing the request lets the block below start the next queued id in the same
			// frame.
			listWWW.Dispose();
			listWWW = null;
		}
		
		if (listWWW == null && planesQueue.Count > 0)
		{
			string planeId = planesQueue.Dequeue();
			// An empty id sends full=0, any other id full=1.
			listWWW = new WWW(string.Format(GET_PLANES, Constants.version, planeId, Constants.version, planeId == string.Empty ? "0" : "1"));
			Debug.Log(listWWW.url);
		}
	}
	
	void LoadSpawnPoints()
	{
		string json = spawnText.text;
		// Expects an object keyed by spawn-point name, each with three-element pos and rot arrays.
		JSONNode node = JSONNode.Parse(json);
		int count = node.Count;
		for (int i = 0; i < count; i++)
		{
			SpawnPoint sp = new SpawnPoint();
			sp.position = new Vector3(node[i]["pos"][0].AsFloat, node[i]["pos"][1].AsFloat, node[i]["pos"][2].AsFloat);
			sp.euler = new Vector3(node[i]["rot"][0].AsFloat, node[i]["rot"][1].AsFloat, node[i]["rot"][2].AsFloat);
			spDict[node.AsObject.Key(i)] = sp;
		}
	}
	
	public void SetConfig(string url, PlaneConfig config)
	{
		configDict[url] = config;
	}
	
	public PlaneConfig GetConfig(string name)
	{
		if (configDict.ContainsKey(name))
		{
			return configDict[name];
		}
		return null;
	}
	
	public SpawnPoint GetSpawnPoint(string name)
	{
		if (spDict.ContainsKey(name))
		{
			return spDict[name];
		}
		return null;
	}
	
	public string[] GetPlanesList()
	{
		string[] ret = new string[configDict.Count];
		int i = 0;
		foreach (KeyValuePair<string, PlaneConfig> kv in configDict)
		{
			// Entries read "name (url)" in the dictionary's enumeration order.
			ret[i] = string.Format("{0} ({1})",kv.Value.name, kv.Value.url);
			i++;
		}
		return ret;
	}
	
	public string[] GetSpawnPointsList()
	{
		string[] ret = new string[spDict.Keys.Count];
		spDict.Keys.CopyTo(ret, 0);
		return ret;
	}
}
