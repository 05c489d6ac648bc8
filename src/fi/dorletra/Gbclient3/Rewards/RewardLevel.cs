/*
 * Plain holder for an image string, a level string and a seen count.
 */
using System;
using UnityEngine;

namespace fi.dorletra.Gbclient3.Rewards
{
    public class RewardLevel
    {
        public String image;
        public String level;
        public Int32 seenTimes;
    }
}
