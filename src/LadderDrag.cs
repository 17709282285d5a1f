/*
 * Drags the ladder container within the limits given by SetLadderDrag. Mouse down records the
 * start point and arms dragging. Each move more than 5 pixels from that point adds the move delta
 * to the sprite position and clamps it. Mouse up, or a drag start that is already used, disarms
 * dragging. Touch moves skip the armed check.
 */
using UnityEngine;

public class LadderDrag : MonoBehaviour
{
	private Vector2 touchStartPosition;
	
	private bool isMouseDown;
	
	public dfControl thisSprite;
	
	private float maxX;
	private float maxY;
	private bool ScrollableY;
	
	public void SetLadderDrag(float _maxX, float _maxY, bool _ScrollableY)
	{
		maxX = _maxX;
		maxY = _maxY;
		ScrollableY = _ScrollableY;
	}

	public void OnMouseEnter(dfControl control, dfMouseEventArgs args)
    {
		touchStartPosition = args.Position;
	}
	
	public void OnMouseDown(dfControl control, dfMouseEventArgs args)
    {
        touchStartPosition = args.Position;
		isMouseDown = true;
    }
    
    public void OnMouseUp(dfControl control, dfMouseEventArgs args)
    {
        if (isMouseDown)
            isMouseDown = false;
    }

    public void OnDragStart(dfControl control, dfDragEventArgs args) 
    {
		if(args.Used)
			isMouseDown = false;
    }

    public void OnMouseMove(dfControl control, dfMouseEventArgs args)
    {
        if (!(args is dfTouchEventArgs) && !isMouseDown)
            return;

        if (args.Used || (args.Position - touchStartPosition).magnitude <= 5)
            return;
		
		float x = thisSprite.Position.x + args.MoveDelta.x;
		float y = thisSprite.Position.y + args.MoveDelta.y;

		// x stays between maxX and 0: with maxX -1400, a result of -1500 becomes -1400 and 30
		// becomes 0.
		if (x < maxX)
			x = maxX;
		else if (x > 0f)
			x = 0f;

		if (ScrollableY)
		{
			if (y < 0f)
				y = 0f;
			else if (y > -maxY)
				y = -maxY;
		}
		else
			y = thisSprite.Position.y;

		thisSprite.Position = new Vector2(x, y);
        args.Use(); 
    }
}
