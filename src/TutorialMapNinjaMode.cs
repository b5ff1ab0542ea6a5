/*
 * Shows the ninja-mode tutorial on the map: a tapping hand and a mask with a circle at the same
 * position. Both are created once from prefabs as children and reused on later Init calls. Hide
 * stops the hand with destruction, fades the mask out and drops both references, so the next Init
 * creates new ones.
 */
using UnityEngine;

public class TutorialMapNinjaMode : MonoBehaviour
{
    private TutorialHand hand;
    private TutorialMask mask;

    [Header("Linked Objects")]        
    public GameObject handPrefab;
    public GameObject maskPrefab;

    public void Init(Vector3 position, Camera renderCamera)
    {
        // Create Hand
        if (hand == null)
        {
            hand = Instantiate(handPrefab).GetComponent<TutorialHand>();
            var handTransform = hand.transform;
            handTransform.parent = transform;
            handTransform.localPosition = Vector3.zero;
        }
        hand.StartTapAnimation(position);

        // Create Mask 
        if (mask == null)
        {
            mask = Instantiate(maskPrefab).GetComponent<TutorialMask>();
            var maskTransform = mask.transform;
            maskTransform.parent = transform;
            maskTransform.localPosition = Vector3.zero;
        }
        // Background alpha 0.75 and a circle 1.75 world units across at the tap position, shown
        // over 0.25 s.
        mask.Init(renderCamera, 0.75f, position, 1.75f);
        mask.Show(0.25f);
    }

    public void Hide()
    {
        if (hand != null)
        {
            hand.Stop(true);
            hand = null;
        }

        if (mask != null)
        {
            mask.Hide(0.2f);
            mask = null;
        }
    }
}
