/*
 * Shows one PhantomKey item on a sacrifice card. Init stores the key and its image, then
 * SetPhantomkeyInfo fills the card: it writes the durability, max durability and level labels,
 * sizes the portrait, hides the durability label when durability is empty, shows the bookmark and
 * rebuilds the status tags. DurabilityEmpty and CheckStatusTags read the stored field rather than
 * the argument, so the key must be stored before SetPhantomkeyInfo runs. The tag animator is found
 * or added on first use and kept for later calls.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[RequireComponent(typeof(GUITagStatusAnimation))]
public class GUIBaseSacrificeItemInfo : MonoBehaviour
{
	public UI2DSprite profileImage2dSprite;

	public UILabel soulLabel;

	public UILabel maxSoulLabel;

	public UILabel levelLabel;

	public UISprite tagStausSprite;

	public UILabel tagStatusLabel;

	public UISprite bookmarkSprite;

	public int profileWidth = 123;

	public int profileHeight = 123;

	private bool isBookmark;

	private bool isInBand;

	private PhantomKey phantomkey;

	protected GUITagStatusAnimation tagAnimation;

	public PhantomKey Phantomkey
	{
		get
		{
			return this.phantomkey;
		}
	}

	public Sprite Image
	{
		get
		{
			return this.profileImage2dSprite.sprite2D;
		}
	}

	public virtual bool IsInBand
	{
		get
		{
			return this.isInBand;
		}
	}

	public virtual bool IsBookmark
	{
		get
		{
			return this.isBookmark;
		}
	}

	protected void Init(PhantomKey _phantomkey, Sprite _image)
	{
		this.phantomkey = _phantomkey;
		this.profileImage2dSprite.sprite2D = _image;
		this.SetPhantomkeyInfo(_phantomkey);
	}

	protected virtual void SetPhantomkeyInfo(PhantomKey _phantomkey)
	{
		// The "#,0" format groups thousands and drops decimals, so 12345 shows as "12,345" under a
		// culture that uses commas.
		this.soulLabel.text = _phantomkey.Durability.ToString("#,0");
		this.maxSoulLabel.text = "/" + _phantomkey.MaxDurability.ToString("#,0");
		this.levelLabel.text = _phantomkey.Level.ToString("#,0");
		this.profileImage2dSprite.SetDimensions(this.profileWidth, this.profileHeight);
		this.DurabilityEmpty();
		this.SetBookmark(_phantomkey);
		// On the first call the animator does not exist yet, so nothing is stopped here;
		// CheckStatusTags creates it.
		if (this.tagAnimation != null)
		{
			this.tagAnimation.Stop();
		}
		this.CheckStatusTags();
	}

	protected virtual bool DurabilityEmpty()
	{
		if (this.phantomkey.IsDurabilityEmpty)
		{
			this.soulLabel.gameObject.SetActive(false);
			return true;
		}
		this.soulLabel.gameObject.SetActive(true);
		return false;
	}

	protected virtual void SetBookmark(PhantomKey _phantomkey)
	{
		this.isBookmark = _phantomkey.IsBookmark;
		this.bookmarkSprite.gameObject.SetActive(this.isBookmark);
	}

	protected virtual void CheckStatusTags()
	{
		if (this.tagAnimation == null)
		{
			this.tagAnimation = base.gameObject.GetComponent<GUITagStatusAnimation>();
			if (this.tagAnimation == null)
			{
				this.tagAnimation = base.gameObject.AddComponent<GUITagStatusAnimation>();
			}
			this.tagAnimation.InitSet(this.tagStausSprite, this.tagStatusLabel);
		}
		this.tagAnimation.Clear();
		// Tags fill slots from 0 in a fixed order. An item that is in a deck and out of durability
		// gets In_Band at 0 and No_Soul at 1, while an item that is only out of durability gets
		// No_Soul at 0.
		int tagIndex = 0;
		this.isInBand = false;
		if (this.phantomkey.Decks.Count > 0)
		{
			GUITagStatusType tagType = GUITagStatusType.In_Band;
			this.tagAnimation.tags[tagIndex] = tagType;
			this.tagAnimation.spriteNames[tagIndex] = this.tagAnimation.getTagSpriteName(tagType);
			this.isInBand = true;
			tagIndex++;
		}
		if (this.phantomkey.IsDurabilityEmpty)
		{
			GUITagStatusType tagType = GUITagStatusType.No_Soul;
			this.tagAnimation.tags[tagIndex] = tagType;
			this.tagAnimation.spriteNames[tagIndex] = this.tagAnimation.getTagSpriteName(tagType);
			tagIndex++;
		}
		this.tagAnimation.Play();
	}
}
