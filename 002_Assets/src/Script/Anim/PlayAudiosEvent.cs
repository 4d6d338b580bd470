/*
 * Plays a clip through this object's AudioSource, creating the component when missing, and
 * destroys it after the clip's duration if playback has stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class PlayAudiosEvent : MonoBehaviour
{

    private AudioSource mAudiosource;

    public void PlayAudio(AudioClip audiosfile)
    {
        mAudiosource = GetComponent<AudioSource>();
        if (mAudiosource == null)
        {
            mAudiosource = gameObject.AddComponent<AudioSource>();
        }
        mAudiosource.clip = audiosfile;
        mAudiosource.Play();

        StartCoroutine(DelayedCallback(mAudiosource.clip.length));
    }

    IEnumerator DelayedCallback(float time)
    {
        yield return new WaitForSeconds(time);

        mAudiosource = GetComponent<AudioSource>();
        // The isPlaying check keeps the source while a newer clip is still running; that clip's
        // own coroutine removes it later.
        if (mAudiosource != null && !mAudiosource.isPlaying)
        {
            Destroy(mAudiosource);
        }
    }


}
