/*
 * Protobuf-net contract for a sticker book. It holds pages, each with a background name and placed
 * stickers, plus a list of available sticker IDs. Stickers are identified by integer ID and have a
 * position given as a ProtoVector3.
 */
namespace QuateVia.Protobuf.Player {

	using System;

  using System.Collections.Generic;
  using ProtoBuf;

  using QuateVia.Protobuf.GameObject;

  [ProtoContract]
  public class ProtoStickerBook
  {

    [ProtoMember(1, IsRequired = true)]
    public List<ProtoStickerBookPage> pages;

    [ProtoContract]
    public class ProtoStickerBookPage
    {
      [ProtoMember(1, IsRequired = true)]
      public string pageBackground;

      [ProtoMember(2, IsRequired = true)]
      public List<ProtoSticker> stickers;
    }

    [ProtoContract]
    public class ProtoSticker
    {
      /// <summary>
      /// Tag 1 is kept only so older data still decodes; stickerID is the member that identifies a
      /// sticker.
      /// </summary>
      [Obsolete]
      [ProtoMember(1, IsRequired = false)]
      public string stickerName;

      [ProtoMember(2, IsRequired = true)]
      public ProtoVector3 position;

      [ProtoMember(3, IsRequired = true)]
      public int stickerID;
    }



    /// <summary>
    /// This is tag 2 of the book itself. The nested classes above number their members separately.
    /// </summary>
    [ProtoMember(2, IsRequired = false)]
    public List<int> availableStickers;

  }

}
