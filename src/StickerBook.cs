/*
 * Wraps a protobuf sticker book and keeps pages and availableStickers non-null after construction
 * and after Deserialize, so callers can use them without null checks. Serialize and Deserialize go
 * through ProtoSerializer, and Save stores this object in the current player's progress under the
 * stickerBook entry.
 */
using QuateVia.ValtaNix.serialization;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using System.Collections.Generic;

public class StickerBook : IGraphoSerializable
{
	private ProtoStickerBook stickerBook;

	public List<ProtoStickerBook.ProtoStickerBookPage> pages
	{
		get
		{
			return this.stickerBook.pages;
		}
	}

	public List<int> PendingStickers
	{
		get
		{
			// Creates the list lazily in case it was set to null after loading.
			if (this.stickerBook.availableStickers == null)
			{
				this.stickerBook.availableStickers = new List<int>();
			}
			return this.stickerBook.availableStickers;
		}
	}

	public StickerBook()
	{
		this.stickerBook = new ProtoStickerBook();
		this.stickerBook.pages = new List<ProtoStickerBook.ProtoStickerBookPage>();
		this.stickerBook.availableStickers = new List<int>();
	}

	public byte[] Serialize()
	{
		return ProtoSerializer.SerializeProtoObject<ProtoStickerBook>(this.stickerBook);
	}

	public void Deserialize(byte[] bytes)
	{
		this.stickerBook = ProtoSerializer.DeserializeProtoObject<ProtoStickerBook>(bytes);
		// The deserialized message may lack these lists; empty ones are put in their place.
		if (this.stickerBook.pages == null)
		{
			this.stickerBook.pages = new List<ProtoStickerBook.ProtoStickerBookPage>();
		}
		if (this.stickerBook.availableStickers == null)
		{
			this.stickerBook.availableStickers = new List<int>();
		}
	}

	public void Save()
	{
		// Saves through the current player, so the book must belong to that player.
		PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.stickerBook, this, DataChangeImportance.Normal);
	}

	public GraphoSerializableID GetSerializableID()
	{
		return GraphoSerializableID.StickerBook;
	}
}
