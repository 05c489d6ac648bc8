using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class ColorSlider : MonoBehaviour
{
	private float sliderPos = 0;
	
	private Color color = Color.black;
	
	private int pixelMargin = 4;
	
	// Texture2D because we need to use GetPixelBilinear which isn't supported on RenderTextures
	private Texture2D texture;
	private float texWidth;
	private float uvMargin;
	
	private bool initialized = false;
	
	private float colorUVx;
	
	private RectTransform rectTrans;
	private RectTransform pointer;
	private Vector3[] screenCorners;
	
	public Image image;
	
	public Color Color
	{
		get{ return color; }
		set 
		{ 
			color = value; 
			if( initialized )
				SetPointerPositionToColor(); 
		}
	}
	
	void Awake()
	{
		screenCorners = new Vector3[ 4 ];
		rectTrans = (RectTransform)transform;
	}
	
	IEnumerator Start()
	{
		texture = image.sprite.texture;
		pointer = (RectTransform)transform.GetChild( 0 );
		
		texWidth = texture.width;
		uvMargin = pixelMargin / texWidth;
		
		// Black is treated as "no colour set yet", so a stored black skin colour is replaced by
		// the slider's first colour after the margin.
		if( this.Color == Color.black )
			this.Color = texture.GetPixelBilinear( uvMargin, 0.5f );
		
		// Have to yield before calling SetPointerPositionToColor, otherwise parent size is wrong
		initialized = true;
		// Initialized is set before the wait, so a Color assigned during this frame moves the
		// pointer at once.
		yield return new WaitForEndOfFrame();
		SetPointerPositionToColor();
	}

	public void HandleMouseDrag( BaseEventData eventData )
	{
		// Convert to PointerEventData, since we know the type
		PointerEventData pointerData = (PointerEventData)eventData;
		PickColor( pointerData.position, pointerData.enterEventCamera );
	}

	private void PickColor( Vector2 cursorScreenPos, Camera cam )
	{
		rectTrans.GetWorldCorners( screenCorners );//0-left down, 1-left up, 2-right up, 3-right down
		float spaceLeft, spaceWidth;

		if( cam != null )
		{
			spaceLeft = cam.WorldToScreenPoint( screenCorners[ 0 ] ).x;
			spaceWidth = cam.WorldToScreenPoint( screenCorners[ 2 ] ).x - spaceLeft;
		}
		else
		{
			spaceLeft = screenCorners[ 0 ].x;
			spaceWidth = screenCorners[ 2 ].x - spaceLeft;
		}
		
		// Cursor offset as a fraction of the bar width, e.g. cursor 150 on a bar from 100 to 300
		// gives 0.25.
		sliderPos = ( cursorScreenPos.x - spaceLeft ) / spaceWidth;
		sliderPos = Mathf.Clamp01( sliderPos );
		PickColor( sliderPos );
	}	
	
	public void PickColor( float percentage )
	{
		// Update the pointer position and get the color from the texture
		float width = rectTrans.rect.width;
		UpdatePointerPosition( width, percentage );
		this.color = texture.GetPixelBilinear( colorUVx, 0.5f );
		
		// Set the parent color to this color
		SendMessageUpwards( "SetColor", this.color );
	}
	
	private void UpdatePointerPosition( float width, float position )
	{
		//Make sure that we don't cover fully the edges
		colorUVx = Mathf.Lerp( uvMargin, 1-uvMargin, position );
		
		if( width < 0 )
			width = 0;
		Vector2 pos = pointer.anchoredPosition;
		pos.x = width * position;
		pointer.anchoredPosition = pos;
	}
	
	private void SetPointerPositionToColor()
	{
		// Searches the middle row for an exact ARGB match; if none matches, the pointer stays
		// where it was.
		int pixelCount = texture.width - pixelMargin * 2;
		Color[] pixels = texture.GetPixels( pixelMargin, texture.height / 2, pixelCount, 1 );
		int pixelLength = pixels.Length;
		uint color32 = color.ColorToARGBUInt();
		float width = rectTrans.rect.width;
		for( int i = 0; i < pixelLength; i++ )
		{
			uint pixel = pixels[ i ].ColorToARGBUInt();
			if( pixel == color32 )
			{
				// Index over the inner width gives the slider fraction, the inverse of the margin
				// mapping above.
				sliderPos = ( float )i / ( float )pixelCount;
				UpdatePointerPosition( width, sliderPos );
				return;
			}
		}
	}
}
