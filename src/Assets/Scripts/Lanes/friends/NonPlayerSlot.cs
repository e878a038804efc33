/*
 * Shows a non-player search result as a name plus a picture downloaded from the URL nested under
 * picture, then data, then url. InitWithSearchResult must run before Start, because Start reads
 * picture_url. Start takes a texture from GetFBPic, which creates the texture and starts a
 * coroutine that fills it once the download finishes. Download or decode failures are logged and
 * passed to the abort callback.
 */
using UnityEngine;

public class NonPlayerSlot : MonoBehaviour 
{
	public UILabel label_name;
	public UITexture texture;
	
	const int			FACEBOOK_TEXTURE_SIZE	= 128;
	private string		picture_url = null;
	Texture2D			picFB = null;

	public void InitWithSearchResult( System.Collections.Generic.Dictionary< string, object > dict )
	{
		// The "name" key is required, since the dictionary indexer throws if it is missing.
		label_name.text = dict[ "name" ].ToString();
		
		var pic_dict = dict[ "picture" ] as System.Collections.Generic.Dictionary< string, object >;
		if( pic_dict != null )
		{
			var data_dict = pic_dict[ "data" ] as System.Collections.Generic.Dictionary< string, object >;
			if( data_dict != null )
			{
				picture_url = data_dict[ "url" ].ToString();
			}
		}
	}

	private void Start()
	{
		// The texture is assigned at once, and its pixels arrive later when the coroutine
		// completes.
		Texture2D tex = GetFBPic( picture_url );
		if( tex )
		{
			texture.mainTexture = tex;
		}
	}

	/// <summary>
	/// Makes a secondary attempt at downloading profile pictures from facebook if we don't have it
	/// in cache.
	/// </summary>
	/// <returns>texture handler (might not have the picture data ready).</returns>
	/// <param name="url">URL.</param>
	Texture2D GetFBPic( string url )
	{
		// The texture is cached, so each slot starts at most one download.
		if( picFB )
		{
			return picFB;
		}
		
		picFB = new Texture2D( FACEBOOK_TEXTURE_SIZE, FACEBOOK_TEXTURE_SIZE );
		
		StartCoroutine( FetchFBPic( picFB, url, AbortThisFBDownload ) );
		
		return picFB;
	}
	
	System.Collections.IEnumerator FetchFBPic( Texture2D texture, string url, System.Action abortCallback )
	{		
		var connection = new WWW( url );
		yield return connection;
		if (connection.error == null)
		{
			try
			{
				connection.LoadImageIntoTexture( texture );
			}
			catch (System.Exception e)
			{
				Debug.LogError( "FetchFBPic exception: " + e.ToString() );
				abortCallback();
			}
		}
		else
		{
			Debug.LogError("FetchFBPic connection error: " + connection.error );
			abortCallback();
		}
	}
	
	void AbortThisFBDownload()
	{
	}
}
