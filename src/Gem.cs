/*
 * Collectible that bobs its model up and down forever and adds one gem to the game count when
 * picked up.
 */
using DG.Tweening;

public class Gem : Pickup
{
    protected override void Start()
    {
        base.Start();

        model
            .transform
            .DOLocalMoveY(0.1f, 1)
            .SetRelative()
            .SetEase(Ease.InOutQuad)
            .SetLoops(-1, LoopType.Yoyo);
    }

    public override void PickUp()
    {
        base.PickUp();
        GameManager.Instance.IncrementGems();
    }
}
