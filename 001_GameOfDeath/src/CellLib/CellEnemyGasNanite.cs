/*
 * Declares the enemy nanite's three states, each with a fixed explicit value, and a plain value
 * struct of jig parameters: where it starts and faces, where and how it turns, its length, and
 * where spikes sit on two wires and which way they point.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SimpleEngine;
using CellGame.Resources;
using GameOfDeath;
using CellLib;

namespace CellLib
{
    public enum CellEnemyNaniteState
    {
        Fertilizing = 0,
        Growing = 1,
        Frozen = 2
    }

    public struct EnemyNaniteJigArgs
    {
        public Vector3 startPos;
        public Vector3 startOrientation;
        public Vector3 turnOrientation;
        public float turnLocation;
        public Vector3 turnPosition;
        public int jigLength;
        public float spikeOnWire1Location;
        public GameOfDeath.GDDirection spikeOnWire1Direction;
        public float spikeOnWire2Location;
        public GameOfDeath.GDDirection spikeOnWire2Direction;
    }
}
