using UnityEngine;

public class SlideRotator : Slidable
{

    public override void Slide(float delta)
    {
        base.Slide(delta);

        //rotate base on the slide juice
        this.transform.Rotate(-Vector3.up, delta);

    }
}
