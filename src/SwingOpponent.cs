using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// One man on the street the fights are with: a crook, a cop, a soldier. The director owns
    /// him; the tactics, the bullets and the police cars read and steer his state. Positions are in
    /// source units.
    /// </summary>
    public sealed class SwingOpponent
    {
        /// <summary>Which of the body's nodes each rig joint follows, for the flesh stand-ins.</summary>
        public static int[] JMap;

        /// <summary>The body's nodes: 0 the hips, 1 the chest, 9 the gun hand.</summary>
        public SwingRigRagdoll.Node[] N;
        /// <summary>Where he stands.</summary>
        public Vector3 anchor;
        /// <summary>The way he faces, flat.</summary>
        public Vector3 forward = Vector3.forward;
        /// <summary>Spawn spot, x and z.</summary>
        public float sx, sz;
        /// <summary>"crook", "cop", "army".</summary>
        public string faction = "crook";
        /// <summary>"swat" for a rifleman, else empty.</summary>
        public string role = "";
        /// <summary>"stand", "ragdoll", "dead" ...</summary>
        public string state = "stand";
        /// <summary>What he is doing: "chase", "circle", "aim", "burst" ...</summary>
        public string aiMode = "";
        /// <summary>The tactic he follows: "", "cover", "peek", "reload", "flee" ...</summary>
        public string tac = "";
        /// <summary>Which look he wears.</summary>
        public int skinIdx;
        /// <summary>Health now, and at the last think, and full.</summary>
        public float health = 100f, lastHealth = -1f, maxHealth = 100f;
        /// <summary>Rounds left in the magazine; -1 before the first shot.</summary>
        public int mag = -1;
        /// <summary>Walking speed.</summary>
        public float moveSpeed = 22f;
        /// <summary>How far he crouches, 0 to 1.</summary>
        public float crouch;
        /// <summary>Which way he sidesteps, -1 to 1.</summary>
        public float strafe;
        /// <summary>Timers: hit cooldown, time down, time settling, time into an attack, time till he may attack, back-up call, next bark, line of sight
        /// check, time without sight, reload, stagger, time in the tactic, next tactic think, target
        /// cooldown, van jump.</summary>
        public float cd, ragT, settleT, attackT, attackCool, backupT, barkT, losT, noSightT, reloadT, staggerT, tacT, thinkTac, tgtCd, vanJumpT;
        /// <summary>Cover and peek spots, and where a flank goes.</summary>
        public Vector3 coverPos, peekPos, flankPos;
        /// <summary>Where he aims while held in a hold-up; null when free.</summary>
        public Vector3? hunts;
        /// <summary>His gun, shown in his hands; null when he has none drawn.</summary>
        public SwingGunProp gunProp;
        /// <summary>True when he carries a gun.</summary>
        public bool gun;
        /// <summary>Flags: a city crook rather than a gang man, an army man, held or pinned by the
        /// army rules, in a street crime, off the population, corpse gone, riding a van, getting out
        /// of one, heading back, noticed him.</summary>
        public bool cityCrook, armyMan, armyHold, armyPin, crimeMan, populationDisabled, corpseRemoved, vanPassenger, dismount, returning, noticed;
        /// <summary>True while his corpse lies still; true once his attack has landed.</summary>
        public bool corpseSleeping, attackHit;
        /// <summary>Tactics flags: has cover, cover is low, has a peek spot, flanked already, morale
        /// checked, broke and ran, the player has him, his target flees.</summary>
        public bool hasCover, coverLow, hasPeek, flankDone, moraleChecked, broke, pcHas, tgtFleeing;

        /// <summary>True once he is dead.</summary>
        public bool Dead => state == "dead" || health <= 0f;
    }
}
