/*
 * Captures screenshots and image sequences. Holding C saves a timestamped PNG at the size
 * multiplier, with the UI camera optionally hidden and turned back on after a delay. While rec is
 * set, every frame is saved to the output folder at a fixed capture frame rate. Leaving recording
 * restores the previous frame rate, working directory and UI camera.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class CaptureScreenshotHD : MonoBehaviour {

	public string path = @"C:\";
	public bool show_ui;
	private string folder = @"C:\ScreenshotMovieOutput\";
	public int multiplier = 1;
	public float reactivateDelay = 2.5f;
	public bool rec;
	private string currentDir;
	private int frameRate = 25;
	private int counter;
	private int old_framerate;
	private Camera uiCam;
	private bool rec_started = false;


	void Start() {
		old_framerate = Time.captureFramerate;
		currentDir = Directory.GetCurrentDirectory();
		Directory.CreateDirectory(folder);
		uiCam = UnityEngine.Object.FindObjectOfType<UICamera>().GetComponent<Camera>();
	}
	
	void Update () {
		// GetKey is true every frame the key is held, so holding C saves one shot per frame.
		if(Input.GetKey(KeyCode.C)) {
			uiCam.enabled = show_ui;
			string now = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_ffff");
			Application.CaptureScreenshot(path + "screenshot_" + now + ".png", multiplier);
			StartCoroutine(EnableUIRoot ());
			counter++;
		}
		
		if(rec) {
			uiCam.enabled = show_ui;
			// captureFramerate moves game time forward a fixed 1/25 s per frame, however slow each
			// capture is.
			Time.captureFramerate = frameRate;
			Directory.SetCurrentDirectory(@"C:\");
			string name = string.Format("{0}/shot {1:D04}.png", folder, Time.frameCount);
			Application.CaptureScreenshot(name, multiplier);
			rec_started = true;
		} else {
			if (rec_started) {
				Time.captureFramerate = old_framerate;
				Directory.SetCurrentDirectory(currentDir);
				uiCam.enabled = true;
				rec_started = false;
			}
		}
	}
	
	IEnumerator EnableUIRoot() {
		yield return new WaitForSeconds(reactivateDelay);
		uiCam.enabled = true;
	}
	
	void OnApplicationQuit() {
		Directory.SetCurrentDirectory(currentDir);
	}
}
