/*
 * Builds a building lobby as Unity GameObject hierarchies from a plan of nested dictionaries.
 * BuildLobbyInterior lays out tiles, border, beams, lights, columns, a front desk, mailboxes,
 * directories and art in feet. It fills a LobbyKit value and passes it by ref to the Lobby*
 * helpers, so they all share its materials, parent and wall height. BuildLobbyFinishes works in
 * Ft-scaled units: it lays a stone floor, tiles a ceiling around lift and box reveals, lines the
 * lift bank with bronze panels that leave gaps at openings, and adds a canopy over the apartment
 * doors. Small helpers create text labels and hinged door leaves. PullShellNight publishes a
 * clamped night factor to shaders and warms the lazily created facade glass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    public static partial class SwingApartment
    {
        // ----------------------------------------------------------------
        // LOBBY BUILDER
        //
        // The hall between the lift bank and the far wall: a 4-ft tile
        // field framed by a dark stone border, a runner and entry mat on
        // the centre line, beams with recessed downlights, a front desk
        // with a branded feature wall, mailboxes, wayfinding directories
        // and an art wall. Sizes are in feet above the apron top.
        // ----------------------------------------------------------------
        private static void BuildLobbyInterior(Transform root, Vector3 rootSrc, Dictionary<string, object> plan, float apronTop, SwingApartmentLights lights, float bankZ, float bankSign)
        {
            // Every field the helpers read (apronTop, rootSrc, lights, H, lob and the shared
            // materials) is assigned below before the first Lobby* call.
            LobbyKit kit = default;
            kit.apronTop = apronTop;
            kit.rootSrc = rootSrc;
            kit.lights = lights;
            // With no bounds the method returns before the LobbyInterior object exists, so root
            // gets no children.
            var B = D(plan, "bounds"); if (B == null) return;
            float wT = F(plan, "wallTFt", 0.5f);
            // Everything is kept 0.12 ft inside the wall's inner face; with the default 0.5 ft
            // wall that is an inset of 0.62 ft.
            float inset = wT + 0.12f;
            float x1 = F(B, "minX") + inset;
            float x2 = F(B, "maxX") - inset;
            // bankZ is divided by Ft to bring it into feet, then stepped off the bank wall face
            // toward the lobby; with wT 0.5 and bankSign +1 the open edge sits at bankZ/Ft + 0.42.
            float zClosed = F(B, "maxZ") - inset, zOpen = bankZ / SwingApartment.Ft + bankSign * (wT * 0.5f + 0.17f);
            float zFar = zClosed;
            // When the bank faces negative z, the open edge moves to the inset min bound and the
            // bank-side value becomes the far edge, so z1..z2 below is always ordered low to high.
            if (bankSign < 0f) { float t = zOpen; zOpen = F(B, "minZ") + inset; zFar = t; }
            float z1 = Mathf.Min(zOpen, zFar), z2 = Mathf.Max(zOpen, zFar);

            // H is read once here; beams, columns, the feature wall and its slats all hang from
            // it.
            kit.H = WallHFt;
            float H = kit.H;
            kit.lob = new GameObject("LobbyInterior").transform;
            kit.lob.SetParent(root, false);
            // Materials are made again on every call. Those stored in kit are also used inside the
            // helpers; the locals are used only in this method.
            var stoneMat = PlanMat(0xd8d0c2, 0.3f, 0.02f, 1f, false);
            kit.darkStone = PlanMat(0x3a3634, 0.25f, 0.05f, 1f, false);
            var columnStone = PlanMat(0x4b4643, 0.3f, 0.05f, 1f, false);
            var runnerMat = PlanMat(0x2a2e39, 0.95f, 0f, 1f, false);
            kit.rug = PlanMat(0x6d5f55, 0.95f, 0f, 1f, false);
            var beamMat = PlanMat(0xe9e4d8, 0.9f, 0f, 1f, false);
            kit.bronze = PlanMat(0x6b5a3e, 0.35f, 0.6f, 1f, false);
            var brassMat = PlanMat(0xa88a4f, 0.3f, 0.8f, 1f, false);
            var deskMat = PlanMat(0x3a2a1f, 0.55f, 0f, 1f, false);
            var deskTopMat = PlanMat(0xe6dfd3, 0.2f, 0.02f, 1f, false);
            kit.leather = PlanMat(0x2c2826, 0.5f, 0.05f, 1f, false);
            kit.leatherLt = PlanMat(0x3a3532, 0.55f, 0.05f, 1f, false);
            var darkMetal = PlanMat(0x222222, 0.5f, 0.4f, 1f, false);
            var steelMat = PlanMat(0x8a8a8a, 0.5f, 0.3f, 1f, false);
            kit.pot = PlanMat(0x3d3a37, 0.7f, 0f, 1f, false);
            kit.leaf = PlanMat(0x3f6b3a, 0.8f, 0f, 1f, false);
            kit.glassTop = PlanMat(0xa8c4cc, 0.1f, 0f, 0.45f, false);

            Material downMat = PlanMat(0xffffff, 0.5f, 0f, 1f, true);
            var screenGlow = Glow(0x9fc4ea, 0.75f);
            var dirGlow = Glow(0xd9e4ee, 0.55f);
            kit.shade = Glow(0xffe0b8, 0.7f);
            kit.cove = Glow(0xffd8a8, 0.85f);
            kit.fixtureCol = new Color(1f, 0.92f, 0.78f);

            float margin = 2f;
            float clrX1 = x1 + margin, clrX2 = x2 - margin;
            // nX counts the whole 4-ft tiles that fit between the 2-ft margins, and sx0 centres
            // that row. For example, x1..x2 = -50..50 gives a clear width of 96, nX = 24, sx0 =
            // -48, and tile centres at -46, -42, …, 46.
            int nX = Mathf.FloorToInt((clrX2 - clrX1) / 4f);
            float sx0 = (clrX1 + clrX2) * 0.5f - nX * 2f;
            float clrZ2 = z2 - margin;
            // The z rows are anchored to clrZ2 and 2 ft extra is reserved, so the leftover strip
            // falls on the z1 side. With z1 = 0 and z2 = 60: clrZ2 = 58, nZ = floor(56/4) = 14,
            // sz0 = 2, and tiles span z 2..58.
            int nZ = Mathf.FloorToInt((clrZ2 - z1 - 2f) / 4f);
            float sz0 = clrZ2 - nZ * 4f;

            // Field of 4-ft tiles in the clear inner hall.
            for (int i = 0; i < nX; i++)
                for (int j = 0; j < nZ; j++)
                    LobbyDeco("Tile", stoneMat, 3.88f, 0.05f, 3.88f,
                        sx0 + 2f + i * 4f, 0.06f, sz0 + 2f + j * 4f, ref kit);

            // Dark stone border around the tile field.
            LobbyDeco("Border", kit.darkStone, x2 - x1, 0.05f, z2 - clrZ2, (x1 + x2) * 0.5f, 0.06f, (clrZ2 + z2) * 0.5f, ref kit);
            // The first two strips cover the full width at both z ends, beyond clrZ2 and below
            // sz0. The two side strips fill only between them, so the four strips together frame
            // the tile block without overlapping.
            LobbyDeco("Border", kit.darkStone, x2 - x1, 0.05f, sz0 - z1, (x1 + x2) * 0.5f, 0.06f, (z1 + sz0) * 0.5f, ref kit);
            LobbyDeco("Border", kit.darkStone, sx0 - x1, 0.05f, clrZ2 - sz0, (x1 + sx0) * 0.5f, 0.06f, (sz0 + clrZ2) * 0.5f, ref kit);
            // The east strip starts where the last tile column ends, at sx0 + nX*4; with the
            // example above that is x 48..50.
            LobbyDeco("Border", kit.darkStone, x2 - (sx0 + nX * 4f), 0.05f, clrZ2 - sz0, (sx0 + nX * 4f + x2) * 0.5f, 0.06f, (sz0 + clrZ2) * 0.5f, ref kit);

            // The runner, entry mat, door gap and entry planters are all placed relative to
            // runnerX, so moving it shifts them together.
            float runnerX = 0f;
            // The runner runs from 0.25 ft past z1 to 6.5 ft short of z2. The 6-ft entry mat
            // centred 3.1 ft from z2 then fills z2-6.1..z2-0.1, just past the runner's end.
            LobbyDeco("Runner", runnerMat, 8f, 0.04f, z2 - 6.5f - (z1 + 0.25f), runnerX, 0.11f, (z1 + 0.25f + z2 - 6.5f) * 0.5f, ref kit);
            LobbyDeco("EntryMat", PlanMat(0x1e1e1e, 0.98f, 0f, 1f, false), 12f, 0.055f, 6f,
                runnerX, 0.06f, z2 - 3.1f, ref kit);

            // Beam lines under the ceiling
            float beamW = 0.8f, beamT = 0.5f, ceilY = H - 0.06f;
            // Beams repeat every 8 ft from z1+5.5 and stop before the last 2 ft. The cross beams
            // below start at sx0+4, so both grids align with the tile field.
            for (float bz = z1 + 5.5f; bz < z2 - 2f; bz += 8f)
                LobbyDeco("Beam", beamMat, x2 - x1, beamW, beamT, (x1 + x2) * 0.5f, ceilY - beamW, bz, ref kit);
            for (float cx = sx0 + 4f; cx < x2 - 2f; cx += 8f)
                LobbyDeco("Beam", beamMat, beamT, beamW, z2 - z1, cx, ceilY - beamW, (z1 + z2) * 0.5f, ref kit);

            int nLights = 0;
            // Lights start 4 ft off each beam grid, at sx0+8 against beams at sx0+4, sx0+12, and
            // at z1+9.5 against z1+5.5, z1+13.5, so each sits midway between two beams. nLights is
            // only used in the log line.
            for (float wx = sx0 + 8f; wx < x2 - 4f; wx += 8f)
                for (float wz = z1 + 9.5f; wz < z2 - 4f; wz += 8f)
                {
                    LobbyDeco("Downlight", downMat, 1.2f, 0.05f, 1.2f, wx, ceilY - 0.06f, wz, ref kit);
                    LobbyDownlight(wx, ceilY - 0.5f, wz, 330f, 110f, ref kit);
                    nLights++;
                }

            // Perimeter walls
            LobbyWall(x2 - x1, 0.3f, (x1 + x2) * 0.5f, z2 - 0.15f, ref kit);
            LobbyWall(0.3f, z2 - z1, x1 + 0.15f, (z1 + z2) * 0.5f, ref kit);
            LobbyWall(0.3f, z2 - z1, x2 - 0.15f, (z1 + z2) * 0.5f, ref kit);

            // Wall faces, open around the entry door
            float doorHalf = F(plan, "doorWFt", 3.5f) + 1.2f;
            // The left face ends at runnerX - doorHalf and the right face starts at runnerX +
            // doorHalf, leaving the entry opening uncovered.
            LobbyWallFace(runnerX - doorHalf - x1, 0.08f, (x1 + runnerX - doorHalf) * 0.5f, z2 - 0.04f, ref kit);
            LobbyWallFace(x2 - (runnerX + doorHalf), 0.08f, (runnerX + doorHalf + x2) * 0.5f, z2 - 0.04f, ref kit);
            LobbyWallFace(0.08f, z2 - z1, x1 + 0.04f, (z1 + z2) * 0.5f, ref kit);
            LobbyWallFace(0.08f, z2 - z1, x2 - 0.04f, (z1 + z2) * 0.5f, ref kit);

            // Four columns stand at fixed offsets (x ±28, z1+16 and z1+40) that do not scale with
            // the hall.
            foreach (float jx in new[] { -28f, 28f })
                foreach (float ji in new[] { z1 + 16f, z1 + 40f })
                {
                    // Column with bronze base and capital
                    LobbySolid("Column", columnStone, 2f, H, 2f, jx, 0f, ji, ref kit);
                    LobbySolid("ColumnBase", kit.bronze, 2.5f, 0.6f, 2.5f, jx, 0f, ji, ref kit);
                    LobbyDeco("ColumnCap", kit.bronze, 2.5f, 0.5f, 2.5f, jx, H - 0.6f, ji, ref kit);
                }

            // Front desk
            float deskX = -32f, deskZ = z1 + 8f;
            // Every desk part is offset along fdir, so the counter front lies on its +fdir side
            // and the work surface, chair and feature wall lie toward -fdir. Changing the sign
            // mirrors the whole desk group.
            float fdir = 1f;
            LobbySolid("DeskFront", deskMat, 12f, 3.6f, 0.3f, deskX, 0f, deskZ + fdir * 1.1f, ref kit);
            LobbySolid("DeskSide", deskMat, 0.3f, 3.6f, 2.5f, deskX - 5.85f, 0f, deskZ, ref kit);
            LobbySolid("DeskSide", deskMat, 0.3f, 3.6f, 2.5f, deskX + 5.85f, 0f, deskZ, ref kit);
            // Counter top and brass rail
            LobbySolid("DeskTop", deskTopMat, 12.6f, 0.15f, 1.4f, deskX, 3.6f, deskZ + fdir * 0.8f, ref kit);
            LobbyDeco("DeskRail", brassMat, 12.6f, 0.08f, 0.08f, deskX, 3.75f, deskZ + fdir * 1.45f, ref kit);
            LobbySolid("DeskWork", deskMat, 11.4f, 0.1f, 1.6f, deskX, 2.45f, deskZ - fdir * 0.5f, ref kit);
            LobbyDeco("DeskModesty", deskMat, 11.4f, 2.4f, 0.1f, deskX, 0f, deskZ - fdir * 1.25f, ref kit);

            // Two monitors with keyboards, and a phone
            foreach (float mx in new[] { deskX - 2.4f, deskX + 2.4f })
            {
                LobbyDeco("MonitorBase", darkMetal, 0.8f, 0.05f, 0.55f, mx, 2.55f, deskZ - fdir * 0.15f, ref kit);
                LobbyDeco("MonitorNeck", darkMetal, 0.14f, 0.9f, 0.08f, mx, 2.6f, deskZ - fdir * 0.15f, ref kit);
                LobbyDeco("MonitorBezel", darkMetal, 1.9f, 1.15f, 0.06f, mx, 3.25f, deskZ - fdir * 0.2f, ref kit);
                LobbyDeco("Screen", screenGlow, 1.76f, 1.02f, 0.02f, mx, 3.315f, deskZ - fdir * 0.24f, ref kit);
                LobbyDeco("Keyboard", steelMat, 1.4f, 0.06f, 0.5f, mx, 2.55f, deskZ - fdir * 0.85f, ref kit);
                LobbyDeco("Mouse", darkMetal, 0.22f, 0.08f, 0.35f, mx + 1f, 2.55f, deskZ - fdir * 0.85f, ref kit);
            }
            LobbyDeco("Phone", darkMetal, 0.7f, 0.18f, 0.8f, deskX, 2.55f, deskZ - fdir * 0.5f, ref kit);
            LobbyDeco("Handset", darkMetal, 0.18f, 0.1f, 0.75f, deskX - 0.25f, 2.73f, deskZ - fdir * 0.5f, ref kit);

            var cSpot = new GameObject("ConciergeSpot").transform;
            cSpot.SetParent(kit.lob, false);
            // The same conversion as the other placements: feet times Ft, raised by apronTop, then
            // divided by U.
            cSpot.localPosition = new Vector3(deskX * SwingApartment.Ft, apronTop, (deskZ - fdir * 1.8f) * SwingApartment.Ft) / U;
            // The spot looks along +fdir, past the desk toward the hall.
            cSpot.localRotation = Quaternion.LookRotation(new Vector3(0f, 0f, fdir));
            cSpot.gameObject.AddComponent<SwingConcierge>();

            // Desk chair
            float seatZ = deskZ - fdir * 2.4f;
            LobbyCylinder("ChairBase", darkMetal, 1.05f, 0.08f, deskX, 0.02f, seatZ, false, ref kit);
            LobbyCylinder("ChairPost", steelMat, 0.09f, 1.35f, deskX, 0.1f, seatZ, false, ref kit);
            var cSeat = LobbySolid("ChairSeat", kit.leather, 1.6f, 0.25f, 1.6f, deskX, 1.45f, seatZ, ref kit);
            // The seat is given the same +fdir facing as the concierge spot.
            cSeat.gameObject.AddComponent<SwingSeat>().Configure(new Vector3(0f, 0f, fdir));
            LobbySolid("ChairBack", kit.leather, 1.6f, 1.7f, 0.2f, deskX, 1.7f, seatZ - fdir * 0.8f, ref kit);

            /* Feature wall behind the desk with bronze slats, a cove glow
             * and a name plate. */
            float featZ = deskZ - fdir * 4.6f;
            LobbySolid("FeatureWall", PlanMat(0x2f2c2a, 0.3f, 0.05f, 1f, false),
                16f, H - 0.8f, 0.6f, deskX, 0f, featZ, ref kit);
            // Slats run 1 ft apart from deskX-7.5 to deskX+7.5. The 0.01 slack keeps the last one
            // despite float accumulation, which gives 16 slats.
            for (float sx = deskX - 7.5f; sx <= deskX + 7.5f + 0.01f; sx += 1f)
                LobbyDeco("Slat", kit.bronze, 0.15f, H - 1.2f, 0.7f,
                    sx, 0.2f, featZ + fdir * 0.05f, ref kit);
            LobbyDeco("FeatureGlow", kit.cove, 15.6f, 0.1f, 0.4f,
                deskX, H - 0.85f, featZ + fdir * 0.35f, ref kit);
            LobbyDownlight(deskX, H - 1.2f, featZ + fdir * 1.5f, 220f, 60f, ref kit);
            LobbyDeco("NamePlate", kit.darkStone, 8.4f, 1.5f, 0.1f,
                deskX, 5.4f, featZ + fdir * 0.4f, ref kit);
            // Any exception from making the label is swallowed, so the rest of the lobby is still
            // built.
            try
            {
                // The yaw is 180 while fdir is positive; fdir is fixed at 1 here, so the 180
                // branch is the one taken.
                var nl = LabelMesh(kit.lob, "THE SWING",
                    deskX * SwingApartment.Ft, apronTop + 14.889151f,
                    (featZ + fdir * 0.47f) * SwingApartment.Ft, fdir > 0 ? 180f : 0f,
                    new Color(0.9f, 0.78f, 0.5f));
                // The scale is applied only when a label object came back.
                if (nl != null) nl.transform.localScale = Vector3.one * (0.1f * 24f);
            }
            catch (Exception) { }

            // Both lounges, and the planters at ±9 ft either side of the runner by the entry, use
            // fixed positions.
            LobbyLounge(38f, z1 + 34f, ref kit);
            LobbyLounge(-40f, z1 + 34f, ref kit);
            LobbyPlanter(runnerX - 9f, z2 - 2.2f, ref kit);
            LobbyPlanter(runnerX + 9f, z2 - 2.2f, ref kit);

            // Mailboxes on the east wall: 6 rows of 20 doors.
            float mailZ = z1 + 27.5f;
            LobbySolid("MailBacker", kit.bronze, 0.25f, 5.2f, 11.8f,
                x2 - 0.13f, 1.4f, mailZ, ref kit);
            // Six rows at 0.82-ft pitch put the top door at 1.55 + 4.1 = 5.65 ft, so its 0.7-ft
            // height ends at 6.35, just below the name plate at 6.6.
            for (int row = 0; row < 6; row++)
                for (int di = 0; di < 20; di++)
                {
                    LobbyDeco("MailDoor", brassMat, 0.05f, 0.7f, 0.5f,
                        x2 - 0.28f, 1.55f + row * 0.82f, mailZ - 5.6f + di * 0.59f, ref kit);
                    LobbyDeco("MailLock", darkMetal, 0.03f, 0.1f, 0.1f,
                        x2 - 0.31f, 1.85f + row * 0.82f,
                        mailZ - 5.6f + di * 0.59f + 0.15f, ref kit);
                }
            LobbyDeco("MailPlate", kit.darkStone, 0.05f, 0.6f, 11.8f,
                x2 - 0.28f, 6.6f, mailZ, ref kit);

            /* Two wayfinding directories on the lift bank face, each with
             * a small downlight. */
            float signFace = bankZ / SwingApartment.Ft
                + bankSign * (wT * 0.5f + 0.15f);
            foreach (float ez in new[] { -18f, 22f })
            {
                LobbyDeco("DirectoryBezel", darkMetal, 3.2f, 5.2f, 0.15f,
                    ez, 3f, signFace + bankSign * 0.08f, ref kit);
                LobbyDeco("DirectoryScreen", dirGlow, 3f, 5f, 0.02f,
                    ez, 3.1f, signFace + bankSign * 0.165f, ref kit);
                LobbyDownlight(ez, 5.5f, signFace + bankSign * 1.2f, 70f, 20f, ref kit);
            }

            // Art wall on the west side
            float ax = x1 + 0.12f, azA = z1 + 30f;
            LobbyDeco("ArtFrame", deskMat, 0.15f, 5.4f, 8.4f, ax, 2.5f, azA, ref kit);
            LobbyDeco("ArtCanvas", PlanMat(0xe8e3d8, 0.9f, 0f, 1f, false), 0.05f, 5f, 8f, ax + 0.1f, 2.7f, azA, ref kit);
            LobbyDeco("Art", PlanMat(0xb3432b, 0.85f, 0f, 1f, false), 0.03f, 3.2f, 2.6f, ax + 0.14f, 3.4f, azA - 2.2f, ref kit);
            LobbyDeco("Art", PlanMat(0x1f3a5f, 0.85f, 0f, 1f, false), 0.03f, 2.2f, 4.2f, ax + 0.14f, 4.6f, azA + 1.4f, ref kit);
            LobbyDeco("Art", PlanMat(0xd9a441, 0.85f, 0f, 1f, false), 0.03f, 1.4f, 2.4f, ax + 0.14f, 3f, azA + 1.2f, ref kit);
            LobbyDeco("ArtLight", kit.bronze, 0.6f, 0.12f, 2.6f, ax + 0.4f, 8.1f, azA, ref kit);
            LobbyDownlight(ax + 1.2f, 7.8f, azA, 120f, 25f, ref kit);

            // The logged tile counts come straight from nX and nZ.
            Debug.Log($"[SWING] lobby interior: hall x {x1:0}..{x2:0} z {z1:0}..{z2:0} ft, {nX}x{nZ} tiles, {nLights} downlights.");
        }

        /* ---------------- finishes & details ---------------- */
        /* Stone floor, a ceiling cut around the lifts, bronze panels along
         * the lift bank and a canopy over the lobby's apartment doors. */
        private static void BuildLobbyFinishes(Transform root,
            Dictionary<string, object> plan, float apronTop,
            List<object> lifts, List<Vector2> openings,
            float bankZ, bool bankHoriz, float bankSign)
        {
            // As in the interior builder, a plan without bounds adds nothing under root.
            var B = D(plan, "bounds"); if (B == null) return;
            // In this method, positions are multiplied by Ft up front. Only the ceiling split
            // below works in feet.
            float x1 = F(B, "minX") * SwingApartment.Ft;
            float x2 = F(B, "maxX") * SwingApartment.Ft;
            float z1 = F(B, "minZ") * SwingApartment.Ft;
            float z2 = F(B, "maxZ") * SwingApartment.Ft;

            float t = F(plan, "wallTFt", 0.5f) * SwingApartment.Ft;
            float tile = F(plan, "cellFt", 4f) * SwingApartment.Ft;

            // The floor spans the bounds less one wall thickness on each side, centred on the
            // bounds' midpoint.
            float flt = x2 - x1 - t * 2f, flz = z2 - z1 - t * 2f;
            float flcx = (x1 + x2) / 2f, flcz = (z1 + z2) / 2f;

            var stoneMat = PlanMat(0x5d5a55, 0.22f, 0.05f, 1f, false);
            var ceilMat = PlanMat(0xf7f6f1, 0.9f, 0f, 1f, false);
            var bronzeMat = PlanMat(0x4a3f36, 0.45f, 0.35f, 1f, false);

            var lobby = new GameObject("LobbyFinishes").transform;
            lobby.SetParent(root, false);

            // Stone floor over the whole lobby.
            Deco(lobby, "StoneFloor", stoneMat, flt, 0.06f * SwingApartment.Ft, flz, flcx,
                apronTop + 0.03f * SwingApartment.Ft, flcz);

            // The reveals are rectangles in feet where no ceiling is laid. xMin/xMax hold x, and
            // yMin/yMax hold z.
            var reveal = new List<Rect>();
            float lcx = float.MaxValue, lbx = float.MinValue;
            float lcz = float.MaxValue, lbz = float.MinValue;
            float boxStory = F(plan, "storyFt", 10.3f);
            // Only boxes whose c field equals the given value and whose y lies between -1 and 1.5
            // stories contribute. The default story is 10.3 ft.
            foreach (var b in L(plan, "boxes") ?? new List<object>())
            {
                var bx = b as Dictionary<string, object>;
                if (bx == null || (int)F(bx, "c") != 0xb9afa0) continue;
                float by = F(bx, "y");
                if (by < -1f || by > boxStory * 1.5f) continue;
                lcx = Mathf.Min(lcx, F(bx, "x") - F(bx, "w") / 2);
                lbx = Mathf.Max(lbx, F(bx, "x") + F(bx, "w") / 2);
                lcz = Mathf.Min(lcz, F(bx, "z") - F(bx, "d") / 2);
                lbz = Mathf.Max(lbz, F(bx, "z") + F(bx, "d") / 2);
            }
            // The sentinels make lbx > lcx true only if at least one box matched. All matches
            // merge into one rectangle padded by 0.5 ft on each side.
            if (lbx > lcx)
                reveal.Add(Rect.MinMaxRect(lcx - 0.5f, lcz - 0.5f, lbx + 0.5f, lbz + 0.5f));
            // Each lift adds its own footprint, centred on x/z with size w by d.
            if (lifts != null)
                foreach (var ln in lifts)
                {
                    var l = ln as Dictionary<string, object>;
                    reveal.Add(Rect.MinMaxRect(F(l, "x") - F(l, "w") / 2, F(l, "z") - F(l, "d") / 2,
                        F(l, "x") + F(l, "w") / 2, F(l, "z") + F(l, "d") / 2));
                }

            // Ceiling at wall height, split in ft coordinates around the reveals.
            float fx1 = (flcx - flt / 2) / SwingApartment.Ft, fx2 = (flcx + flt / 2) / SwingApartment.Ft;
            float fz1 = (flcz - flz / 2) / SwingApartment.Ft, fz2 = (flcz + flz / 2) / SwingApartment.Ft;
            // Every reveal's z edges, clamped into the hall, become band boundaries, and sorting
            // them yields the bands in order.
            var zeds = new List<float> { fz1, fz2 };
            foreach (var rc in reveal)
            {
                zeds.Add(Mathf.Clamp(rc.yMin, fz1, fz2));
                zeds.Add(Mathf.Clamp(rc.yMax, fz1, fz2));
            }
            zeds.Sort();
            for (int i = 0; i + 1 < zeds.Count; i++)
            {
                float za = zeds[i], zb = zeds[i + 1];
                // Bands thinner than 0.05 ft, such as duplicate edges, produce no slab.
                if (zb - za < 0.05f) continue;
                float z = (za + zb) / 2;
                var xs = new List<float> { fx1, fx2 };
                // Only reveals that cover the band's midpoint split it in x.
                foreach (var rc in reveal)
                    if (z > rc.yMin && z < rc.yMax)
                    {
                        xs.Add(Mathf.Clamp(rc.xMin, fx1, fx2));
                        xs.Add(Mathf.Clamp(rc.xMax, fx1, fx2));
                    }
                xs.Sort();
                for (int k = 0; k + 1 < xs.Count; k++)
                {
                    float xa = xs[k], xb = xs[k + 1];
                    if (xb - xa < 0.05f) continue;
                    var x = (xa + xb) / 2;
                    bool pierced = false;
                    // A cell is skipped when its centre falls inside any reveal. Example: a hall
                    // of 0..100 by 0..50 with one reveal at x 40..60, z 10..20 gives full-width
                    // slabs for z 0..10 and 20..50, and two slabs, 0..40 and 60..100, in the
                    // 10..20 band.
                    foreach (var rc in reveal)
                        if (rc.Contains(new Vector2(x, z))) { pierced = true; break; }
                    if (!pierced)
                        Deco(lobby, "Ceiling", ceilMat,
                            (xb - xa) * SwingApartment.Ft, 0.05f * SwingApartment.Ft,
                            (zb - za) * SwingApartment.Ft, (xa + xb) / 2 * SwingApartment.Ft,
                            apronTop + WallH - 0.06f * SwingApartment.Ft, z * SwingApartment.Ft);
                }
            }

            /* Bronze panels along the lift bank. Openings are sorted along
             * the bank; each lift gets a gap with a header panel above its
             * door. */
            if (lifts != null && lifts.Count > 0 && openings.Count > 0)
            {
                // ulo/uhi bound the lift run along the bank axis (x when bankHoriz, else z),
                // extended by one cellFt tile past the outer lifts.
                float ulo = float.MaxValue, uhi = float.MinValue;
                foreach (var lo in lifts)
                {
                    var l = lo as Dictionary<string, object>;
                    float c = (bankHoriz ? F(l, "x") : F(l, "z")) * SwingApartment.Ft;
                    float h = (bankHoriz ? F(l, "w") : F(l, "d")) * SwingApartment.Ft / 2;
                    ulo = Mathf.Min(ulo, c - h - tile);
                    uhi = Mathf.Max(uhi, c + h + tile);
                }
                // The sort works in place, so the caller's openings list is reordered. The sweep
                // below needs openings in ascending order along the bank.
                openings.Sort((p, q) => p.x.CompareTo(q.x));
                // Panels sit on the lobby side of the bank wall, half its thickness plus 0.05 ft
                // off bankZ.
                float plane = bankZ + bankSign * (t / 2 + 0.05f * SwingApartment.Ft);
                float thick = 0.1f * SwingApartment.Ft;
                // This emits one bronze panel spanning lo..hi along the bank and yLo..yHi above
                // apronTop, rotated to match the bank axis.
                void Panel(float lo, float hi, float yLo, float yHi)
                {
                    // Spans under 0.05 are dropped. That includes negative spans, which occur when
                    // one opening's gap starts before the previous one ends.
                    if (hi - lo < 0.05f) return;
                    float aMid = (lo + hi) / 2, aLen = hi - lo;
                    float aHt = yHi - yLo;
                    float pyCenter = apronTop + (yLo + yHi) / 2;
                    if (bankHoriz)
                        Deco(lobby, "BankPanel", bronzeMat,
                            aLen, aHt, thick,
                            aMid, pyCenter, plane);
                    else
                        Deco(lobby, "BankPanel", bronzeMat,
                            thick, aHt, aLen,
                            plane, pyCenter, aMid);
                }
                // scan is the end of the last panel; each opening closes the solid run before it
                // and restarts scan after its jambs.
                var scan = ulo;
                float jamb = 0.35f * SwingApartment.Ft;
                // The headers start 1.1 ft above the door height plus one jamb.
                float liftTop = F(plan, "doorHFt", DoorHFt) * SwingApartment.Ft + jamb;
                foreach (var w in openings)
                {
                    // The gap spans the opening's width, read from w.y around its centre w.x, plus
                    // a jamb on each side.
                    var a = w.x - w.y / 2 - jamb;
                    var z2b = w.x + w.y / 2 + jamb;
                    Panel(scan, a, 0f, WallH);
                    Panel(a, z2b, liftTop + 1.1f * SwingApartment.Ft, WallH);
                    scan = z2b;
                }
                // The trailing panel runs from the last gap out to uhi.
                Panel(scan, uhi, 0f, WallH);
            }

            // Canopy over the lobby's openable apartment doors
            var doors = L(plan, "doors");
            if (doors != null)
            {
                // The canopy is centred on the mean x/z of the openable doors on floor index 0.
                float ccx = 0f, ccz = 0f;
                int cn = 0; bool vert = true;
                foreach (var dx in doors)
                {
                    var d = dx as Dictionary<string, object>;
                    if (S(d, "k") != "openable" || (int)F(d, "fi") != 0) continue;
                    ccx += F(d, "x"); ccz += F(d, "z"); cn++;
                    // Orientation comes from the last matching door, not from all of them.
                    vert = F(d, "h") > 0.5f;
                }
                if (cn > 0)
                {
                    ccx = ccx / cn * SwingApartment.Ft; ccz = ccz / cn * SwingApartment.Ft;
                    // outward points from the floor centre toward the doors. Mathf.Sign returns 1
                    // for zero, so doors exactly on centre get a positive side.
                    float outward = vert ? Mathf.Sign(ccz - flcz)
                        : Mathf.Sign(ccx - flcx);
                    // The canopy projects 5 ft (frame) from the wall and is 14 ft wide (depth),
                    // with its top 1.2 ft above the door height.
                    float frame = 5f * SwingApartment.Ft, depth = 14f * SwingApartment.Ft;
                    float topY = apronTop + F(plan, "doorHFt", DoorHFt) * SwingApartment.Ft + 1.2f * SwingApartment.Ft;
                    float postW = 0.4f * SwingApartment.Ft;
                    var canMat = PlanMat(0x2f3336, 0.4f, 0.5f, 1f, false);
                    if (vert)
                    {
                        Deco(lobby, "Canopy", canMat, depth, 0.35f * SwingApartment.Ft, frame,
                            ccx, topY, ccz + outward * (frame / 2 + t / 2));
                        // The two posts stand at the canopy's outer edge, inset by SlabT from each
                        // end and from the front, and reach from apronTop to topY.
                        foreach (float s in new[] { -1f, 1f })
                            Deco(lobby, "CanopyPost", canMat, postW, topY - apronTop,
                                postW, ccx + s * (depth / 2 - SlabT), apronTop + (topY - apronTop) / 2,
                                ccz + outward * (frame + t / 2 - SlabT));
                    }
                    else
                    {
                        Deco(lobby, "Canopy", canMat, frame, 0.35f * SwingApartment.Ft, depth,
                            ccx + outward * (frame / 2 + t / 2), topY, ccz);
                        foreach (float s in new[] { -1f, 1f })
                            Deco(lobby, "CanopyPost", canMat, postW, topY - apronTop,
                                postW, ccx + outward * (frame + t / 2 - SlabT),
                                apronTop + (topY - apronTop) / 2, ccz + s * (depth / 2 - SlabT));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a dark centred TextMesh label with the built-in legacy font. Failures are
        /// swallowed, so a missing font or component never stops the caller.
        /// </summary>
        private static void Label(Transform parent, string text,
            float x, float y, float z, float yawDeg)
        {
            try
            {
                var go = new GameObject("Label", typeof(MeshRenderer), typeof(TextMesh));
                go.transform.SetParent(parent, false);
                go.transform.localPosition = new Vector3(x, y, z) / U;
                go.transform.localRotation = Quaternion.Euler(0, yawDeg, 0);
                var tm = go.GetComponent<TextMesh>();
                var font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                tm.font = font;
                tm.text = text; tm.fontSize = 48;
                tm.characterSize = 0.1f * 0.29052f;
                tm.anchor = TextAnchor.MiddleCenter;
                tm.color = new Color(0.12f, 0.12f, 0.12f);
                // The material is assigned only when the font was found; otherwise the renderer
                // keeps its default.
                if (font != null)
                    go.GetComponent<MeshRenderer>().sharedMaterial = TextMat(font);
            }
            catch (Exception) { }
        }

        /// <summary>One apartment door leaf on a hinge pivot, with two
        /// raised panels and a knob on each face; mirror flips the hinge
        /// side.</summary>
        private static void HingedDoor(Transform root, string name,
            float x, float y, float z, bool horizontal,
            float dw, float dh, float wallT, Material mat,
            bool register, bool mirror = false)
        {
            // The leaf is at least 0.24 ft thick, or 52% of the wall when that is thicker; for
            // example, a 0.5-ft wall gives 0.26 ft.
            float leafT = Mathf.Max(0.24f * SwingApartment.Ft, wallT * 0.52f);
            float s = mirror ? -1f : 1f;
            // Do not merge apartment door leaves
            var hinge = new GameObject(name + "~nomerge").transform;
            hinge.SetParent(root, false);
            // The pivot sits on one jamb, half the width from the centre, on the side chosen by s.
            // The leaf is then offset back by s*dw/2, so it is centred on x/z when closed.
            hinge.localPosition = (horizontal
                ? new Vector3(x - s * dw / 2, y, z)
                : new Vector3(x, y, z + s * dw / 2)) / U;
            Solid(hinge, "Leaf", mat, dw, dh, leafT,
                s * dw / 2, dh / 2, 0f);
            // Two panels are placed at 29% and 69% of the height, on the +z face of the leaf only.
            foreach (float py in new[] { dh * 0.29f, dh * 0.69f })
                Deco(hinge, "Panel", mat,
                    dw * 0.62f, dh * 0.26f, 0.055f * SwingApartment.Ft,
                    s * dw * 0.53f, py, leafT * 0.55f);
            float knob = 0.16f * SwingApartment.Ft;
            // A knob is placed at 82% of the width from the hinge on each face, at 51% of the
            // height.
            foreach (float side in new[] { -1f, 1f })
                Deco(hinge, "Knob", Metal, knob, knob, knob,
                    s * dw * 0.82f, dh * 0.51f,
                    side * leafT * 0.62f);

            // The yaw is 0 for horizontal walls and PlanYaw otherwise. s is passed along so the
            // door component knows which way this leaf is hinged.
            var go = hinge.gameObject.AddComponent<SwingApartmentDoor>();
            go.ConfigureAuto(horizontal ? 0f : SwingApartment.PlanYaw, 8.5f * SwingApartment.Ft, s);
        }

        // ----------------------------------------------------------------
        // SHELL ATMOSPHERE
        //
        // Publishes the night factor to shaders and warms the shared
        // facade glass as it rises, once that material exists.
        // ----------------------------------------------------------------

        private static Material ShellGlass =>
            _shellGlass ?? (_shellGlass = PlanMat(0x4f6a7c, 0.2f, 0.4f, 1f, false));

        /// <summary>
        /// Safe to call before the glass exists. Only the global float is set until something reads
        /// ShellGlass, which creates the material.
        /// </summary>
        public static void PullShellNight(float night)
        {
            Shader.SetGlobalFloat("_SwingNight", Mathf.Clamp01(night));
            if (_shellGlass == null) return;
            if (!_shellGlass.IsKeywordEnabled("_EMISSION"))
                _shellGlass.EnableKeyword("_EMISSION");
            // Emission rises linearly with night: night 0 gives black, and night 1 gives the warm
            // colour times 0.55. Values outside 0..1 are clamped first.
            _shellGlass.SetColor("_EmissionColor",
                new Color(1f, 0.86f, 0.62f) * (0.55f * Mathf.Clamp01(night)));
        }
    }
}
