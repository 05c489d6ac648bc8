/*
 * Plain holder pairing an image string with x and y coordinates.
 */
using System;
using UnityEngine;

namespace fi.dorletra.Gbclient3.Rewards
{
    public class Animal
    {
        public String image;
        public double x;
        public double y;

    }
}
