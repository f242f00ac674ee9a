/*
 * Holds named plane configuration strings in memory for lookup by name.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlaneConfigController : MonoBehaviour {

	public Dictionary<string, string> configDict = new Dictionary<string, string>();

	public bool AddConfig(string name, string config, bool overwrite = true) {
		// With overwrite false, an existing name keeps its old config and the call returns false.
		if (overwrite || !configDict.ContainsKey(name)) {
			configDict[name] = config;
			return true;
		}
		return false;
	}

	public string GetConfig(string name) {
		if (configDict.ContainsKey(name)) {
			return configDict[name];
		}
		return string.Empty;
	}

}
