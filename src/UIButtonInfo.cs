/*
 * Describes one touchable button: an animation layer, its hit sprite, hit margins and
 * press/release overlay tracks. MakeTouchCallback turns an array of these into a touch handler. On
 * a touch it picks the button with the highest Clickedness and plays its press overlay. It then
 * attaches move and release handlers that track whether the finger stays on that button. A release
 * over the button sets clicked, which callers read. The selectable helpers copy the same data into
 * a SelectableButtonInfo whose onClicked sets the same flag.
 */
using UnityEngine;

public class UIButtonInfo
{
	public AnimLayer layer;
	public Sprite	collisionSprite;
	
	public bool clicked;
	public bool allowed;
	
	public float extraX;
	public float extraY;
	
	/// <summary>
	/// Extra margin added on top of extraX/extraY only while the button is held, so the finger can
	/// drift a little without cancelling the press.
	/// </summary>
	public float pressedExtraExtraX;
	public float pressedExtraExtraY;

	public int pressTrack;
	public int releaseTrack;

	public UIButtonInfo(AnimLayer btn, int pressTrack_, int releaseTrack_, float extraX_ = 0, float extraY_ = 0, float pressedExtraExtraX_ = 0, float pressedExtraExtraY_ = 0)
	{
		this.layer  = btn;
		// If the layer has no key sprite, hit tests fall back to every sprite in the layer.
		this.collisionSprite = layer.KeySprite;
		
		this.extraX = extraX_;
		this.extraY = extraY_;
		
		this.pressedExtraExtraX = pressedExtraExtraX_;
		this.pressedExtraExtraY = pressedExtraExtraY_;
		
		this.pressTrack   = pressTrack_;
		this.releaseTrack = releaseTrack_;

		allowed = true;
	}

	public static ChainOfCommand.Callback MakeTouchCallback(UIButtonInfo[] buttons)
	{
		// Both locals are shared by every call of the returned handler, so only one press is
		// tracked at a time.
		AnimLayer.OverlayInfo pressOverlay = null;

		bool processing = false;

		return delegate(TouchRef touchRef)
		{
			if (processing) return false;
			
			Vector2 point = touchRef.NormalizedPosition;
			UIButtonInfo pressedButton = null;
			
			float clickedness = 0;
			
			foreach (UIButtonInfo btn in buttons)
			{
				if (btn == null) continue;
				
				// A button whose clicked flag is still set blocks all new presses until the caller
				// clears it.
				if (btn.clicked) return false;
				if (!btn.allowed) continue;
				
				if (btn.collisionSprite != null)
				{
					float c = btn.collisionSprite.Clickedness(point,btn.extraX,btn.extraY);
					// Strict comparison: a hit must score above 0, and on a tie the earlier button
					// in the array wins.
					if (c > clickedness)
					{
						pressedButton = btn;
						clickedness = c;
					}
				}
				else{
					foreach (Sprite s in btn.layer.Sprites)
					{
						
						float c = s.Clickedness(point,btn.extraX,btn.extraY);
						
						if (c > clickedness)
						{
							pressedButton = btn;
							clickedness = c;
						}
					}
				}
			}
			
			if (pressedButton != null)
			{
				pressOverlay = pressedButton.layer.OverlayPlay(pressedButton.pressTrack);
				bool prevTouched = true;
				Jukebox.Inst.PlaySFX("ButtonPress1");

				touchRef.onMove += delegate(TouchRef touchRef2)
				{
					Vector2 point2 = touchRef2.NormalizedPosition;

					// Once the finger has slid off, the margins drop to zero, so re-entering needs
					// the bare sprite. With extraX 0.02 and pressedExtraExtraX 0.01, the margin is
					// 0.03 while on and 0 after leaving.
					float preFactor = prevTouched ? 1 : 0;
					bool touched = false;

					if (pressedButton.collisionSprite != null)
					{
						touched = pressedButton.collisionSprite.Clicked(point2,
																	(pressedButton.extraX + pressedButton.pressedExtraExtraX) * preFactor,
						                                             (pressedButton.extraY + pressedButton.pressedExtraExtraY) * preFactor);
					}
					else{
						foreach (Sprite s in pressedButton.layer.Sprites)
						{
							
							touched |= s.Clicked(point2, (pressedButton.extraX + pressedButton.pressedExtraExtraX) * preFactor,
						                                (pressedButton.extraY + pressedButton.pressedExtraExtraY) * preFactor);
						}
					}
					
					// Moving back onto the button replays the press overlay. Moving off removes it
					// and plays the release track with a sound.
					if (touched && !prevTouched)
					{
						pressOverlay = pressedButton.layer.OverlayPlay(pressedButton.pressTrack);
					}
					if (!touched && prevTouched)
					{
						pressedButton.layer.RemoveOverlay(pressOverlay);
						pressOverlay = null;
						pressedButton.layer.OverlayRewindReverse(pressedButton.releaseTrack);
						Jukebox.Inst.PlaySFX("ButtonPress2");
					}
					
					prevTouched = touched;
				};
				
				processing = true;
				touchRef.onRelease += delegate(TouchRef touchRef2)
				{
					// Releasing frees the handler for new touches. The button counts as clicked
					// only if the finger was still on it.
					processing = false;
					
					pressedButton.layer.RemoveOverlay(pressOverlay);
					pressOverlay = null;
					
					if (prevTouched)
					{
						pressedButton.layer.OverlayRewindReverse(pressedButton.releaseTrack);
						pressedButton.clicked = true;
					}
				};
			}
				
			return false;
		};
	}

	public static SelectableButtonInfo CreateSelectableInfo(UIButtonInfo btn)
	{
		SelectableButtonInfo newSelectableInfo = new SelectableButtonInfo();
		UpdateSelectableInfo(newSelectableInfo, btn);

		return newSelectableInfo;
	}

	public SelectableButtonInfo CreateSelectableInfo()
	{
		return CreateSelectableInfo(this);
	}

	public static void UpdateSelectableInfo(SelectableButtonInfo selectable, UIButtonInfo btn)
	{
		// A null button leaves the selectable unchanged.
		if (btn != null)
		{
			selectable.layer = btn.layer;

			selectable.pressOverlayTrack = btn.pressTrack;
			selectable.releaseOverlayTrack = btn.releaseTrack;
			selectable.collisionSprite = btn.collisionSprite;

			// On Click set the button as clicked.
			selectable.onClicked = () =>
			{
				btn.clicked = true;
			};
		}
	}
}
