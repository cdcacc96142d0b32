/*
 * Builds, once in Awake, a lookup from each reward-type label to the list of reward names that can
 * be picked, plus one dictionary per category that maps those names back to their detail records.
 * A name is the record's name plus " - " and a 1-based running index within its category, so
 * records with the same name still get distinct keys. When the type popup changes, the item popup
 * is refilled from that lookup and set to its first entry, and the getters turn a chosen name back
 * into its record. Clicks on the item or quantity controls refresh the parent text box's scroll
 * bars after a short delay.
 */
using System.Collections.Generic;
using UnityEngine;

public class AddItemBar : MonoBehaviour
{
    public UIPopupList rewardTypeSelection;
    public UIPopupList rewardItemSelection;
    public UILabel rewardQuantityInput;
    public UILabel rewardTypeLabel;

    private TextBoxInput textBoxInput;
    private Dictionary<string,List<string>> allRewards;
    private Dictionary<string,BatonBoxDetails> batonBoxDetails;
    private Dictionary<string,FixedBatonBox> batonDetails;
    private Dictionary<string,CharacterDetails> characterDetails;
    private Dictionary<string,EnemyDetails> enemyDetails;
    private Dictionary<string,ItemDetails> itemDetails;
    private List<string> coinNames;
    private List<string> chipNames;
    private List<string> diamondNames;
    
    void Awake()
    {
        allRewards = new Dictionary<string,List<string>>();

        batonBoxDetails = new Dictionary<string,BatonBoxDetails>();
        batonDetails = new Dictionary<string,FixedBatonBox>();
        characterDetails = new Dictionary<string,CharacterDetails>();
        enemyDetails = new Dictionary<string,EnemyDetails>();
        itemDetails = new Dictionary<string,ItemDetails>();

        coinNames = new List<string>();
        chipNames = new List<string>();
        diamondNames = new List<string>();

        int i;
        
        i = 0;

        // Keys are the name plus a running index, so two enemies both named Slime become "Slime -
        // 1" and "Slime - 2", and Add never meets a duplicate key within one loop.
        foreach(EnemyDetails det in EnemyDetailsRepositoryFactory.Get().FindAll(false))
        {
            i++;
            enemyDetails.Add(det.name + " - " + i,det);
        }

        i = 0;

        foreach (CharacterDetails det in CharacterDetailsRepositoryFactory.Get().FindAll(false))
        {
            i++;
            characterDetails.Add(det.name + " - " + i,det);
        }

        i = 0;

        foreach (ItemDetails det in ItemDetailsRepositoryFactory.Get().FindAll())
        {
            i++;
            itemDetails.Add(det.name + " - " + i,det);
        }

        i = 0;

        foreach(BatonBoxDetails det in BatonBoxDetailsRepositoryFactory.Get().FindAll())
        {
            i++;
            batonBoxDetails.Add(det.Name + " - " + i,det);
        }

        i = 0;

        // The fixed batons come from StoryEditorService's collection, while every other category
        // comes from its repository factory.
        foreach (FixedBatonBox det in StoryEditorService.FixedBatonBoxes.Values)
        {
            i++;
            batonDetails.Add(det.Name + " - " + i,det);
        }

        coinNames.Add("Coin");

        chipNames.Add("Chip");

        diamondNames.Add("Diamond");

        // The order of the type popup's items decides which category each label gets: 0
        // characters, 1 fixed batons, 2 baton boxes, 3 enemies, 4 items, and 5 to 7 the
        // single-entry coin, chip and diamond lists. The popup needs at least eight items, or the
        // indexing throws, and duplicate labels make Add throw.
        allRewards.Add(rewardTypeSelection.items[0],new List<string>(characterDetails.Keys));

        allRewards.Add(rewardTypeSelection.items[1],new List<string>(batonDetails.Keys));

        allRewards.Add(rewardTypeSelection.items[2],new List<string>(batonBoxDetails.Keys));

        allRewards.Add(rewardTypeSelection.items[3],new List<string>(enemyDetails.Keys));

        allRewards.Add(rewardTypeSelection.items[4],new List<string>(itemDetails.Keys));

        allRewards.Add(rewardTypeSelection.items[5],coinNames);

        allRewards.Add(rewardTypeSelection.items[6],chipNames);

        allRewards.Add(rewardTypeSelection.items[7],diamondNames);

        // The list is copied, so later changes to the popup's items leave the stored lookup
        // untouched. The popup's current value must be one of the eight labels, and an empty
        // category makes items[0] throw.
        rewardItemSelection.items = new List<string>(allRewards[rewardTypeSelection.value]);

        rewardItemSelection.value = rewardItemSelection.items[0];
    }

	void Start () 
    {
        // The TextBoxInput sits on the parent object, and DelayToUpdateScrollView reaches its
        // small scroll view through it.
        textBoxInput = transform.parent.gameObject.GetComponent<TextBoxInput>();
	}

    public void onRewardTypeValueChange()
    {
        rewardItemSelection.items = new List<string>(allRewards[rewardTypeSelection.value]);

        rewardItemSelection.value = rewardItemSelection.items[0];

        rewardTypeLabel.text = rewardTypeSelection.value;
    }
   
    public void onClickRewardItemSelection()
    {
        StartCoroutine(DelayToUpdateScrollView());
    }

    public void onClickRewardQuantitySelection()
    {
        StartCoroutine(DelayToUpdateScrollView());
    }

    /// <summary>
    /// Recalculates the owning small scroll view's scroll bars 0.5 s of scaled game time after the
    /// click, instead of in the same frame.
    /// </summary>
    System.Collections.IEnumerator DelayToUpdateScrollView()
    {
        yield return new WaitForSeconds(0.5f);
        textBoxInput.SmallScrollView.ScrollView.UpdateScrollbars();
    }

    /// <summary>
    /// Each getter expects a key made in Awake, that is, an entry of the matching category's item
    /// list; any other string throws KeyNotFoundException.
    /// </summary>
    public FixedBatonBox getBatonDetail(string key)
    {
        return batonDetails[key];
    }

    public BatonBoxDetails getBatonBoxDetail(string key)
    {
        return batonBoxDetails[key];
    }

    public CharacterDetails getCharacterDetail(string key)
    {
        return characterDetails[key];
    }

    public ItemDetails getItemDetail(string key)
    {
        return itemDetails[key];
    }

    public EnemyDetails getEnemyDetail(string key)
    {
        return enemyDetails[key];
    }
}
