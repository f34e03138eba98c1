/*
 * Swaps a building's displayed model when its level changes. The old instance is animated out with
 * DOTween and then destroyed, while the new one is instantiated from the level's config and
 * animated in, either by moving up from UpDownBottom or by scaling up from zero.
 */
using DG.Tweening;
using UnityEngine;


public class UpgradableBuilding : MonoBehaviour
{
    /// <summary>
    /// -1 means no model has been shown yet, so the first UpdateBuilding skips the exit animation.
    /// </summary>
    public int Level = -1;
    public BuildLevelConfig[] Configs;
    public float UpDownBottom = -2;
    public float AnimTime = 1;
    public bool UseUpDownAnim;
    public GameObject BuildingInstance;

    private void Start(){
        UpdateBuilding(0);
    }

    public void UpdateBuilding(int destLevel){
        if(Level!=-1 && BuildingInstance != null){
            if(UseUpDownAnim){
                BuildingInstance.transform.DOLocalMoveY(UpDownBottom, AnimTime).SetEase(Ease.OutBack);
            }else
            {
                BuildingInstance.transform.DOScale(Vector3.zero, AnimTime).SetEase(Ease.OutBack);
            }
            
            // Destruction is delayed by AnimTime so the exit tween can finish.
            Destroy(BuildingInstance, AnimTime);
        } 
        
        // A level past the end of Configs gets no new model but still sets Level. For example,
        // with three configs, destLevel 3 fails 3 >= 4. A config with a null prefab returns before
        // Level is updated.
        if(Configs.Length >= destLevel+1)
        {
            var config = Configs[destLevel];
            if(config.Prefab == null) return;

            BuildingInstance = Instantiate(config.Prefab, transform.position, transform.rotation);
            if(UseUpDownAnim){
                BuildingInstance.transform.localPosition = Vector3.up*UpDownBottom;
                BuildingInstance.transform.DOLocalMoveY(0, AnimTime).SetEase(Ease.OutElastic);
            }else{
                BuildingInstance.transform.localScale = Vector3.zero;
                BuildingInstance.transform.DOScale(Vector3.one, AnimTime).SetEase(Ease.OutElastic);
            }
            
        } 

        Level = destLevel;
    }
}
