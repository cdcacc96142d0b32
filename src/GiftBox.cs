/*
 * Models gift boxes that store ids, counts and a creation time, while the detail objects they
 * refer to are marked DoNotSerialize. Each constructor records the id of every reference it is
 * given. Deserialized then looks up each positive id again through repository factories. Title and
 * Name build display text from whichever references are present. Item subclasses add one typed
 * item, store its id, and reload the item after the base Deserialized runs; CharacterSetGiftBox
 * has no item.
 */
using System;
using UnityEngine;

[SerializeAll]
public abstract class GiftBox : IDeserialized, IEquatable <GiftBox>
{
	/// <summary>
	/// Localization key that Title uses when the box has no reward config.
	/// </summary>
	public const string DEFAULT_BOX_TITLE_KEY = "default_gift_box_title";
	public const string DEFAULT_STAMINA_BOX_NAME_KEY = "stamina_gift_box_name";
	public const string DEFAULT_LEADERBOARD_STAMINA_BOX_NAME_KEY = "leaderboard_stamina_gift_box_name";
	public const string DEFAULT_COINS_BOX_NAME_KEY = "coins_gift_box_name";
	public const string DEFAULT_CHIPS_BOX_NAME_KEY = "chips_gift_box_name";
	public const string DEFAULT_DIAMONDS_NAME_BOX_KEY = "diamonds_gift_box_name";

	/// <summary>
	/// The only field used by Equals and GetHashCode.
	/// </summary>
	private int id;
	/// <summary>
	/// An id of zero means no reference, so Deserialized skips lookups for ids that are not
	/// positive.
	/// </summary>
	private int rewardConfigId;
	private int inAppProductId;
	private int inAppProductAdditionalId;
	private int rewardId;

	[DoNotSerialize]
	private RewardConfigDetails rewardConfigDetails;
	[DoNotSerialize]
	private RewardDetails rewardDetails;
	/// <summary>
	/// Set only by Deserialized, so a newly constructed box shows a product name in Title only
	/// after that call.
	/// </summary>
	[DoNotSerialize]
	private string inAppProductName;
	[DoNotSerialize]
	private InAppProductAdditional inAppProductAdditional;

	private long createdDate;

	public abstract GiftBoxType Type
	{
		get;
	}
	
	[DoNotSerialize]
	public abstract string ItemName
	{
		get;
	}

	protected GiftBox()
	{
	}

	/// <summary>
	/// A null reference leaves its id at 0; inAppProductId is kept as given even though its name is
	/// resolved only later.
	/// </summary>
	protected GiftBox (int id, long createdDate, RewardConfigDetails rewardConfigDetails,
		RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional)
	{
		this.id = id;
		this.createdDate = createdDate;
		if (rewardConfigDetails != null)
		{
			this.rewardConfigDetails = rewardConfigDetails;
			rewardConfigId = rewardConfigDetails.Id;
		}
		if (rewardDetails != null)
		{
			this.rewardDetails = rewardDetails;
			rewardId = rewardDetails.Id;
		}
		this.inAppProductId = inAppProductId;
		if (inAppProductAdditional != null)
		{
			this.inAppProductAdditional = inAppProductAdditional;
			inAppProductAdditionalId = inAppProductAdditional.Id;
		}
	}
	
	public RewardConfigDetails RewardConfigDetails 
	{
		get
		{
			return rewardConfigDetails;
		}
	}

	public RewardDetails RewardDetails
	{
		get
		{
			return rewardDetails;
		}
	}
	
	/// <summary>
	/// Precedence is additional product name, then product name, then config title, then the
	/// localized default; a box with only a reward config shows that config's GiftBoxTitle.
	/// </summary>
	[DoNotSerialize]
	public string Title
	{
		get
		{
			if (inAppProductAdditional != null)
			{
				return inAppProductAdditional.Name;
			}
			if (!string.IsNullOrEmpty(inAppProductName))
			{
				return inAppProductName;
			}
			return RewardConfigDetails == null ? Localization.Get(DEFAULT_BOX_TITLE_KEY) : RewardConfigDetails.GiftBoxTitle;
		}
	}

	/// <summary>
	/// Reward name "Starter" and item name "Sword" give "Starter Sword"; either name alone is
	/// returned when the other is empty, and the result is an empty string when both are empty.
	/// </summary>
	public string Name
	{
		get
		{
			string name = string.Empty;
			if (RewardDetails != null && !string.IsNullOrEmpty(RewardDetails.GiftBoxName))
			{
				name = RewardDetails.GiftBoxName;
			}

			if (!string.IsNullOrEmpty(ItemName))
			{
				if (!string.IsNullOrEmpty(name))
				{
					name = name + " " + ItemName;
				}
				else
				{
					name = ItemName;
				}
			}
			return name;
		}
	}

	/// <summary>
	/// Each lookup runs only for a positive stored id; a repository miss leaves that reference
	/// null.
	/// </summary>
	public virtual void Deserialized()
	{
		if (rewardConfigId > 0)
		{
			RewardConfigDetailsRepository repo = RewardConfigDetailsRepositoryFactory.Get();
			rewardConfigDetails = repo.FindById(rewardConfigId);
		}
		if (rewardId > 0)
		{
			RewardDetailsRepository repo = RewardDetailsRepositoryFactory.Get();
			rewardDetails = repo.FindById(rewardId);
		}
		if (inAppProductId > 0)
		{
			inAppProductName = InAppProductNameRepositoryFactory.Get().FindNameById(inAppProductId);
		}
		if (inAppProductAdditionalId > 0)
		{
			inAppProductAdditional = InAppProductAdditionalRepositoryFactory.Get().FindById(inAppProductAdditionalId);
		}
	}

	public int Id
	{
		get
		{
			return id;
		}
	}

	public long CreatedDate
	{
		get
		{
			return createdDate;
		}
	}

	#region implemented abstract members of object members

	public override int GetHashCode ()
	{
		// The hash uses only id, as Equals compares only id.
		return Hash.HashValue(17, id);
	}

	#endregion

	/// <summary>
	/// Boxes with the same id are equal regardless of type or contents.
	/// </summary>
	public bool Equals (GiftBox other)
	{
		return other != null && id == other.Id;
	}
}

/// <summary>
/// Adds one typed item: itemId is stored, while the item object is reloaded from itemId in each
/// subclass's Deserialized.
/// </summary>
[SerializeAll]
public abstract class AbstractItemGiftBox <T> : GiftBox
{
	[DoNotSerialize]
	protected T item;
	protected int itemId;
	/// <summary>
	/// Serialized with the box, so Type is still known after loading.
	/// </summary>
	private GiftBoxType type;

	protected AbstractItemGiftBox()
	{
	}

	protected AbstractItemGiftBox (int id, long createdDate, RewardConfigDetails rewardConfigDetails,
	                               RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional, T item, GiftBoxType type)
	:base (id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional)
	{
		this.item = item;
		this.type = type;
	}

	public T Item
	{
		get
		{
			return item;
		}
	}

	public override GiftBoxType Type
	{
		get
		{
			return type;
		}
	}
}

public class AlternativeBgmGiftBox : AbstractItemGiftBox <AlternativeBgm>
{
	protected AlternativeBgmGiftBox()
	{
	}

	public AlternativeBgmGiftBox (int id, long createdDate, RewardConfigDetails rewardConfigDetails,
	                               RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional,
	                               AlternativeBgm item)
	:base (id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional, item, GiftBoxType.ALTERNATIVE_BGM)
	{
		// itemId is copied so that Deserialized can reload the item; item must be non-null here.
		itemId = item.Id;
	}
	
	public override string ItemName
	{
		get
		{
			return Item.Name;
		}
	}

	public override void Deserialized()
	{
		base.Deserialized();
		// Base references are restored first, then the item by its stored id; Item is null if the
		// repository has no entry.
		item = AlternativeBgmRepositoryFactory.Get().FindById(itemId);
	}
}

public class CharacterGiftBox : AbstractItemGiftBox <CharacterDetails>
{
	protected CharacterGiftBox()
	{
	}

	public CharacterGiftBox (int id, long createdDate, RewardConfigDetails rewardConfigDetails,
		RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional, CharacterDetails item)
	:base (id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional, item, GiftBoxType.CHARACTER)
	{
		itemId = item.id;
	}
	
	public override string ItemName
	{
		get
		{
			return Item.name;
		}
	}

	public override void Deserialized()
	{
		base.Deserialized();
		item = CharacterDetailsRepositoryFactory.Get().FindById(itemId);
	}
}

public class PhantomKeyGiftBox : AbstractItemGiftBox <EnemyDetails>
{
	protected PhantomKeyGiftBox()
	{
	}

	public PhantomKeyGiftBox (int id, long createdDate, RewardConfigDetails rewardConfigDetails,
		RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional, EnemyDetails item)
	:base (id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional, item, GiftBoxType.PHANTOM_KEY)
	{
		itemId = item.id;
	}
	
	public override string ItemName
	{
		get
		{
			return Item.name;
		}
	}

	public override void Deserialized()
	{
		base.Deserialized();
		item = EnemyDetailsRepositoryFactory.Get().FindById(itemId);
	}
}

public class BatonGiftBox : AbstractItemGiftBox<BatonDetails>
{
	protected BatonGiftBox()
	{
	}
	
	public BatonGiftBox(int id, long createdDate, RewardConfigDetails rewardConfigDetails,
	                        RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional, 
	                        BatonDetails item) : 
	base(id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional, item, GiftBoxType.BATON)
	{
		itemId = item.id;
	}
	
	public override string ItemName
	{
		get
		{
			return Item.name;
		}
	}
	
	public override void Deserialized()
	{
		base.Deserialized();
		item = BatonDetailsRepositoryFactory.Get().FindById(itemId);
	}
}

public class BatonBoxGiftBox : AbstractItemGiftBox<BatonBoxDetails>
{
	protected BatonBoxGiftBox()
	{
	}
	
	public BatonBoxGiftBox(int id, long createdDate, RewardConfigDetails rewardConfigDetails,
	                    RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional, 
	                    BatonBoxDetails item) : 
	base(id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional, item, GiftBoxType.BATON_BOX)
	{
		itemId = item.Id;
	}
	
	public override string ItemName
	{
		get
		{
			return Item.Name;
		}
	}
	
	public override void Deserialized()
	{
		base.Deserialized();
		item = BatonBoxDetailsRepositoryFactory.Get().FindById(itemId);
	}
}

[SerializeAll]
public class ItemGiftBox : AbstractItemGiftBox<ItemDetails>
{
	/// <summary>
	/// Quantity of the item in this box, stored with the box.
	/// </summary>
	private int number;

	protected ItemGiftBox()
	{
	}

	public ItemGiftBox (int id, long createdDate, RewardConfigDetails rewardConfigDetails,
	                    RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional, 
	                    ItemDetails item, int number) : 
		base (id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional, item, GiftBoxType.ITEM)
	{
		itemId = item.id;
		this.number = number;
	}

	public int Number
	{
		get
		{
			return number;
		}
	}

	public override string ItemName {
		get
		{
			return item.name;
		}
	}

	public override void Deserialized ()
	{
		base.Deserialized();
		item = ItemDetailsRepositoryFactory.Get().FindById(itemId);
	}
}

/// <summary>
/// Gift box with no item, so ItemName is null and Name falls back to the reward name alone.
/// </summary>
public class CharacterSetGiftBox: GiftBox
{
	protected CharacterSetGiftBox()
	{
	}

	public CharacterSetGiftBox (int id, long createdDate, RewardConfigDetails rewardConfigDetails,
		RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional)
	:base (id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional)
	{
	}

	public override GiftBoxType Type
	{
		get
		{
			return GiftBoxType.CHARACTER_SET;
		}
	}
	
	public override string ItemName
	{
		get
		{
			return null;
		}
	}
}
