/*
 * Each frame reads 128 Hamming-windowed spectrum bins from the audio listener and publishes only
 * the first bin, multiplied by 100.
 */
using UnityEngine;

public class AudioSpectrum : MonoBehaviour
{
	float[] audioSpectrum;
	public static float spectrumValue {get;private set;} 

	void Start()
	{
		audioSpectrum = new float[128];
	}

	void Update()
	{
		AudioListener.GetSpectrumData(audioSpectrum, 0, FFTWindow.Hamming);

		if ( audioSpectrum != null && audioSpectrum.Length > 0 )
		{
			spectrumValue=audioSpectrum[0]*100;
		}
	}
}
