/*
 * Sets up the part drawer with two MetaFilter top-level entries, one listing part types and one
 * listing kits.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PartDrawerRoot : DrawerRoot {

    public override void Start() {
        // attach to root gameObject

        base.Start();
        firstItems = new DrawerItem[2];

        firstItems[0] = new MetaFilter("type", new string[] {"head", "torso", "waist", "limb", "terminal", "gadget", "weapon", "connector"});
        firstItems[1] = new MetaFilter("kit", new string[] {"elf", "ninja", "spider", "scorpion", "goggles", "cobra", "mermaid", "samurai", "skeleton", "raptor"});
    }
}
