/*
 * Replays a flight log as a growing line. On the first Update it loads semicolon-separated records
 * from the assigned TextAsset, or from log.txt if none is set. Then, once per logFrequency
 * seconds, it parses the next record's position and moves the line's unrevealed vertices to it.
 */
using UnityEngine;
using System.IO;

public class FlightLogPlayback : MonoBehaviour {

	private float updateTime;
	private StreamReader reader;
	public LineRenderer playbackLineRenderer;
	private int playbackCount;
	private int currentLine = 0;
	private string[] playbackLines;

	public TextAsset logAsset;
	public float logFrequency = 1f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(playbackLines == null)
		{
			if(logAsset == null)
			{
				reader = new StreamReader("log.txt");
				playbackLines = reader.ReadToEnd().Split(';');
				reader.Close();
				// The last split element is skipped, which matches a record list that ends with a
				// semicolon.
				playbackCount = playbackLines.Length - 1;
			}
			else
			{
				playbackLines = logAsset.text.Split(';');
				playbackCount = playbackLines.Length - 1;
			}

			playbackLineRenderer.SetVertexCount(playbackCount);
		}


		updateTime += Time.deltaTime;
		if(updateTime >= logFrequency)
		{
			if(currentLine < playbackCount)
			{
				string line = playbackLines[currentLine];
				string[] components = line.Split(',');

				Vector3 position = new Vector3(float.Parse(components[0]), float.Parse(components[1]), float.Parse(components[2]));
				Vector3 eulerAngles = new Vector3(float.Parse(components[3]), float.Parse(components[4]), float.Parse(components[5]));

				// Every remaining vertex collapses onto the newest point, so the line stops there
				// until later records extend it.
				for(int i = currentLine; i < playbackCount; i++)
				{
					playbackLineRenderer.SetPosition(i, position);
				}

				updateTime = 0;
				currentLine++;
			}

		}
	}
}
