/*
 * Keeps the world near the origin by shifting every chunk so that the given chunk takes the old
 * zero chunk's place.
 */
using UnityEngine;

public class ChunkController : Singleton<ChunkController> {

	public Chunk[] chunks;
	public Chunk zeroChunk;


	public void SetZero(Chunk chunk)
	{
		if(chunk != zeroChunk)
		{
			AirTrafficController.Instance.SetImmunity();

			Vector3 delta = chunk.transform.position - zeroChunk.transform.position;
			for(int i = 0; i < chunks.Length; i++)
			{
				chunks[i].transform.position -= delta;
			}
			zeroChunk = chunk;
		}
	}
}
