/*
 * Cycles a sprite-sheet texture by moving the material's main texture offset across a
 * rows-by-columns grid at fps frames per second. currentFrame survives disable and enable, so
 * playback resumes where it stopped.
 */
using UnityEngine;
using System.Collections;

public class UVAnimator : MonoBehaviour {

	public int rows;
	public int columns;
	public int fps;

	private Renderer currentRenderer;
	private int currentFrame;
	private int numFrames;

	void OnEnable() {

		currentRenderer = GetComponent<Renderer>();

		numFrames = rows * columns;

		SetFrame(currentFrame);

		StartCoroutine(Animate());

	}

	void OnDisable() {

		StopAllCoroutines();

	}

	IEnumerator Animate() {

		while(true) {

			if(++currentFrame >= numFrames)
				currentFrame = 0;

			SetFrame(currentFrame);

			yield return new WaitForSeconds(1.0f / fps);

		}

	}

	void SetFrame(int frame) {

		if(currentRenderer != null && currentRenderer.material != null) {

			// X is the fractional part of frame/columns and y is the whole row divided by rows.
			// For example, frame 5 with 4 columns and 2 rows gives an offset of (0.25, 0.5).
			Vector2 offset = new Vector2(((float)frame / columns) - (frame / columns), ((float)(frame / columns) / rows));

			currentRenderer.material.SetTextureOffset("_MainTex", offset);

		}
		
	}

}
