/*
 * Moves the object along a circular or elliptical sway each frame, after an optional delay. Start
 * takes the speed and the sine and cosine amplitudes either from the constant fields or at random
 * from their ranges. LateUpdate then advances both phases and translates the object by the
 * resulting offset.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class SwayEffect : MonoBehaviour {

    [Header("Движение")]
    public MovementType speedType;
    [ShowIf("speedType" , MovementType.RandomRange)]
    public Vector2 speedRange;
    [ShowIf("speedType" , MovementType.Constant)]
    public float speed = 0.1f;
    
    

    [Space(10)]
    public MovementType type; 
	[ShowIf("type", MovementType.Constant)]
    public float sinCof;
    [ShowIf("type", MovementType.Constant)]
	public float cosCof;
    [ShowIf("type", MovementType.RandomRange)]
    [MinMaxSlider(-1f, 1f, true)]
    public Vector2 sinCofVector; 
    [ShowIf("type", MovementType.RandomRange)]
    [MinMaxSlider(-1f, 1f, true)]
    public Vector2 cosCofVector;
    
    public float startDelayInSeconds;

    private float sinMove;
    private float cosMove;

    private Vector3 moveVec = new Vector2(0f,0f);
    
    public enum MovementType
    {
        Constant,
        RandomRange
    }

    void Start()
    {
        if (speedType == MovementType.RandomRange)
        {
            this.speed = Random.Range(speedRange.x, speedRange.y);
        }
        if (type == MovementType.RandomRange)
        {
            this.sinCof = Random.Range(sinCofVector.x, sinCofVector.y);
            this.cosCof = Random.Range(cosCofVector.x, cosCofVector.y);
        }
        
    }

	void LateUpdate ()
    {
        // The delay counts down in frame time; once it reaches zero or below, motion starts.
        if (startDelayInSeconds > 0)
        {
            startDelayInSeconds -= Time.deltaTime;
            return;
        }
        
		// Phases grow by speed per frame, not per second, so the period depends on frame rate;
		// with speed 0.1 a full cycle takes about 63 frames.
		sinMove = sinMove + speed; 
		cosMove = cosMove + speed;
			
		moveVec.y = Mathf.Sin(sinMove) * sinCof;
		moveVec.x = Mathf.Cos(cosMove) * cosCof;
		
		// The offset is added to the position in local space each frame, so the position traces
		// the curve instead of being set to it.
		transform.Translate(moveVec);
		
	}
}
