/*
 * Saves a PNG of every frame into a fresh folder; captureFramerate makes game time advance
 * 1/frameRate per frame regardless of real time.
 */
using UnityEngine;

public class ScreenShot : MonoBehaviour
{
	public string folder = "ScreenshotFolder";
	public int frameRate = 25;
	
	string realFolder = string.Empty;
	
	void Start()
	{
		Time.captureFramerate = frameRate;
		
		realFolder = folder;
		
		for (int i = 1; System.IO.Directory.Exists(realFolder); ++i) {
			realFolder = folder + i;
		}
		
		
		System.IO.Directory.CreateDirectory(realFolder);
		
	}
	
	void Update()
	{
		// D04 pads the frame number, so frame 7 becomes 0007 shot.png.
		string name = string.Format("{0}/{1:D04} shot.png", realFolder, Time.frameCount);
		
		Application.CaptureScreenshot(name);
	}
}
