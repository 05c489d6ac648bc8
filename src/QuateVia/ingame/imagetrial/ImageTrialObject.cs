/*
 * Reports a click on an image answer by passing an event, with this object as sender, to the
 * active trial game's item behaviour.
 */
using QuateVia.game;
using QuateVia.ingame.imagetrial;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.imagetrial
{
  public class ImageTrialObject : UITrialObject
  {
    public void Answered()
    {
      BaseEvent ev = new BaseEvent();
      ev.sender = gameObject;
      GameModule.FindModule<BaseTrialGame>().itemBehaviour.ItemClicked(ev);
    }
  }
}
