/*
 * Rebuilds a wall's layer list from a built-in table of default layers, one group per construction
 * name. ManageWallElements picks the wall passed in or the wall of
 * CurrentData.Instance.SelectedUinfo. It strips every layer except the two surface-resistance
 * entries, then appends the table rows whose construction name equals the selected info's Type,
 * but only when UseDefault is set. Finally it sets the external surface resistance and moves that
 * entry to the end. Table rows are ElementConfig records whose factory lambdas call Add_Element,
 * so each UElement is only built at the moment it is added. The shared selected info supplies the
 * type string and the default flag, and has its calculation flag cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UValueCalculator.Classes.WallElements
{
    /// <summary>
    /// Pairs a held wall reference with the routine that refills a wall with default layers; the
    /// two parts do not read each other's state.
    /// </summary>
    public class WallElements
    {
        /// <summary>
        /// Only SetWallType uses this property; ManageWallElements works on its explicitWall
        /// argument or the selected wall, never on this one.
        /// </summary>
        private UWall Wall { get; set; }

        /// <summary>
        /// Changing WallType here does not touch the layer list, and ManageWallElements chooses its
        /// layers from the selected info's Type string rather than from WallType.
        /// </summary>
        public void SetWallType(UWall.WallTypes type)
        {
            Wall.WallType = type;
        }

        /// <summary>
        /// Copies its positional arguments onto a new UElement and computes nothing. d is
        /// Thickness, Lambda_layer is ThermalConductivity, Lambda_Bridge is BridgeConductivity,
        /// fraction is BridgePortion, p is Density and c is HeatFlow. R_layer and R_Bridge are
        /// stored as given, so editing a thickness or conductivity in the table means editing the
        /// matching resistance by hand. For the brick row, 220 and 0.77 go with 0.286, which is
        /// 0.220 / 0.77 ≈ 0.286.
        /// </summary>
        private UElement Add_Element(bool isBridged, string Name, string Category, double d, double Lambda_layer, double Lambda_Bridge, double fraction, double p, double c, double R_layer, double R_Bridge)
        {
            // A new object is created on every call, so two walls filled from the table never
            // share an element instance.
            return new UElement
            {
                IsBridged = isBridged,
                Name = Name,
                Category = Category,
                Thickness = d,
                ThermalConductivity = Lambda_layer,
                BridgeConductivity = Lambda_Bridge,
                BridgePortion = fraction,
                Density = p,
                HeatFlow = c,
                ThermalResistance = R_layer,
                BridgeResistance = R_Bridge
            };
        }

        /// <summary>
        /// explicitWall overrides the selected wall. Type, UseDefault and DoCalcNow are still read
        /// from the selected info in either case.
        /// </summary>
        public void ManageWallElements(UWall explicitWall = null)
        {
            // The ?. lets a missing selection fall through to a null wall instead of throwing.
            UWall wall = explicitWall ?? CurrentData.Instance.SelectedUinfo?.Wall;
            // The method returns early when no info is selected even if explicitWall was supplied,
            // because the later steps read Type, UseDefault and DoCalcNow from that info.
            if (wall == null || CurrentData.Instance.SelectedUinfo == null)
                return;

            // This is the same object that was null-checked above; it is cached so that every
            // later step reads one instance.
            var uInfo = CurrentData.Instance.SelectedUinfo;
            // The flag is cleared before the list is edited. Nothing in this method sets it back
            // to true, so turning it on again is left to the caller.
            uInfo.DoCalcNow = false;

            // Clear out old elements carefully
            for (int i = wall.Elements.Count - 1; i >= 0; i--)
            {
                // The loop walks backward so that RemoveAt only shifts entries that have already
                // been visited and none is skipped. For [Internal, Brick, Plaster, External],
                // indexes 2 and 1 are removed, leaving [Internal Surface Resistance, External
                // Surface Resistance] in their old order.
                string name = wall.Elements[i].Name;
                // The comparison is exact and case-sensitive. A surface entry spelled any other
                // way is removed like a normal layer, and nothing here recreates it.
                if (name != "External Surface Resistance" && name != "Internal Surface Resistance")
                {
                    // This also drops any layers a user added or edited, so the wall keeps only
                    // the two surface entries plus whatever the table adds next.
                    wall.Elements.RemoveAt(i);
                }
            }

            // Embedded definitions of the wall elements and their applicable types
            var elementDefinitions = new List<ElementConfig>
            {
                new ElementConfig("Plaster (dense)", new List<string> { "Masony Solid Wall" }, () => Add_Element(false, "Plaster (dense)", "", 13, 0.57, 0, 0, 1300, 1000, 0.023, 0)),
                new ElementConfig("Brick", new List<string> { "Masony Solid Wall" }, () => Add_Element(false, "Brick", "", 220, 0.77, 0, 0, 1700, 800, 0.286, 0)),

                new ElementConfig("Plaster (lightweight)", new List<string> { "Masony Cavity Wall Unfilled" }, () => Add_Element(false, "Plaster (lightweight)", "", 13, 0.18, 0, 0, 600, 1000, 0.072, 0)),
                new ElementConfig("Concrete block (dense)", new List<string> { "Masony Cavity Wall Unfilled" }, () => Add_Element(false, "Concrete block (dense)", "", 100, 1.13, 0, 0, 2000, 1000, 0.088, 0)),
                new ElementConfig("Cavity unventilated", new List<string> { "Masony Cavity Wall Unfilled" }, () => Add_Element(false, "Cavity unventilated", "", 50, 0.18, 0, 0, 1, 1000, 0.18, 0)),
                new ElementConfig("Brick outer leaf", new List<string> { "Masony Cavity Wall Unfilled" }, () => Add_Element(false, "Brick outer leaf", "", 105, 0.77, 0, 0, 1700, 800, 0.136, 0)),

                new ElementConfig("Plasterboard (standard wallboard)", new List<string> { "MasonyFull Cavity fill Injected" }, () => Add_Element(false, "Plasterboard (standard wallboard)", "", 12.5, 0.21, 0, 0, 700, 1000, 0.060, 0)),
                new ElementConfig("airspace / plaster dabs", new List<string> { "MasonyFull Cavity fill Injected" }, () => Add_Element(true, "airspace / plaster dabs", "", 15, 0.17, 0.43, 0.20, 1, 1000, 0.17, 0.0349)),
                new ElementConfig("Concrete block (dense)", new List<string> { "MasonyFull Cavity fill Injected" }, () => Add_Element(false, "Concrete block (dense)", "", 100, 1.13, 0, 0, 2000, 1000, 0.088, 0)),
                new ElementConfig("Cavity fill", new List<string> { "MasonyFull Cavity fill Injected" }, () => Add_Element(false, "Cavity fill", "", 100, 0.04, 0, 0, 30, 1450, 2.5, 0)),
                new ElementConfig("Brick outer leaf", new List<string> { "MasonyFull Cavity fill Injected" }, () => Add_Element(false, "Brick outer leaf", "", 105, 0.77, 0, 0, 1700, 800, 0.136, 0)),

                new ElementConfig("Plasterboard (standard wallboard)", new List<string> { "Masony Full Cavity Fill Slabs" }, () => Add_Element(false, "Plasterboard (standard wallboard)", "", 12.5, 0.21, 0, 0, 700, 1000, 0.060, 0)),
                new ElementConfig("airspace / timber battens", new List<string> { "Masony Full Cavity Fill Slabs" }, () => Add_Element(true, "airspace / timber battens", "", 22, 0.18, 0.13, 0.118, 1, 1000, 0.18, 0.169)),
                new ElementConfig("Concrete block (dense)-", new List<string> { "Masony Full Cavity Fill Slabs" }, () => Add_Element(false, "Concrete block (dense)-", "", 100, 1.13, 0, 0, 2000, 1000, 0.088, 0)),
                new ElementConfig("Cavity fill, slabs", new List<string> { "Masony Full Cavity Fill Slabs" }, () => Add_Element(false, "Cavity fill, slabs", "", 100, 0.04, 0, 0, 30, 1030, 2.5, 0)),
                new ElementConfig("Brick outer leaf", new List<string> { "Masony Full Cavity Fill Slabs" }, () => Add_Element(false, "Brick outer leaf", "", 105, 0.77, 0, 0, 1700, 800, 0.136, 0)),

                new ElementConfig("Plaster (lightweight)-", new List<string> { "Masony Partial Cavity Fill" }, () => Add_Element(false, "Plaster (lightweight)-", "", 13, 0.18, 0, 0, 600, 1000, 0.072, 0)),
                new ElementConfig("Concrete Block (dense)", new List<string> { "Masony Partial Cavity Fill" }, () => Add_Element(false, "Concrete Block (dense)", "", 100, 1.13, 0, 0, 2000, 1000, 0.088, 0)),
                new ElementConfig("insulation", new List<string> { "Masony Partial Cavity Fill" }, () => Add_Element(false, "insulation", "", 75, 0.04, 0, 0, 20, 1450, 1.875, 0)),
                new ElementConfig("Cavity Unventilated", new List<string> { "Masony Partial Cavity Fill" }, () => Add_Element(false, "Cavity Unventilated", "", 40, 0.18, 0, 0, 1, 1000, 0.18, 0)),
                new ElementConfig("Brick Outer leaf", new List<string> { "Masony Partial Cavity Fill" }, () => Add_Element(false, "Brick Outer leaf", "", 105, 0.77, 0, 0, 1700, 800, 0.136, 0)),

                new ElementConfig("Plasterboard-wall", new List<string> { "Diaphragm Wall" }, () => Add_Element(false, "Plasterboard-wall", "", 12.5, 0.25, 0, 0, 700, 1000, 0.050, 0)),
                new ElementConfig("internal insulation", new List<string> { "Diaphragm Wall" }, () => Add_Element(true, "internal insulation", "", 120, 0.04, 0.13, 0.12, 15, 1030, 3, 0.923)),
                new ElementConfig("Brick Inner Leaf", new List<string> { "Diaphragm Wall" }, () => Add_Element(false, "Brick Inner Leaf", "", 105, 0.56, 0, 0, 1700, 800, 0.187, 0)),
                new ElementConfig("air voids / webs", new List<string> { "Diaphragm Wall" }, () => Add_Element(true, "air voids / webs", "", 225, 0.216, 0.56, 0.18, 1, 1000, 0.216, 0.402)),
                new ElementConfig("Brick Outer Leaf", new List<string> { "Diaphragm Wall" }, () => Add_Element(false, "Brick Outer Leaf", "", 105, 0.77, 0, 0, 1700, 800, 0.136, 0)),

                new ElementConfig("Plasterboard--", new List<string> { "Timber Framed Insulation between Studs" }, () => Add_Element(false, "Plasterboard--", "", 12.5, 0.21, 0, 0, 700, 1000, 0.060, 0)),
                new ElementConfig("Vapour control layer", new List<string> { "Timber Framed Insulation between Studs" }, () => Add_Element(false, "Vapour control layer", "", 0, 0, 0, 0, 0, 0, 0, 0)),
                new ElementConfig("insulation / timber frame", new List<string> { "Timber Framed Insulation between Studs" }, () => Add_Element(true, "insulation / timber frame", "", 140, 0.04, 0.12, 0.15, 12, 1030, 3.50, 1.167)),
                new ElementConfig("Plywood sheathing", new List<string> { "Timber Framed Insulation between Studs" }, () => Add_Element(false, "Plywood sheathing", "", 12, 0.13, 0, 0, 500, 1600, 0.092, 0)),
                new ElementConfig("Breather membrane", new List<string> { "Timber Framed Insulation between Studs" }, () => Add_Element(false, "Breather membrane", "", 0, 0, 0, 0, 0, 0, 0, 0)),
                new ElementConfig("Cavity unventilated-", new List<string> { "Timber Framed Insulation between Studs" }, () => Add_Element(false, "Cavity unventilated-", "", 50, 0.18, 0, 0, 1, 1000, 0.18, 0)),
                new ElementConfig("Brick Outer leaf-", new List<string> { "Timber Framed Insulation between Studs" }, () => Add_Element(false, "Brick Outer leaf-", "", 105, 0.77, 0, 0, 1700, 800, 0.136, 0)),

                new ElementConfig("Plasterboard-cold frame", new List<string> { "Light Steel Frame Cold Frame" }, () => Add_Element(false, "Plasterboard-cold frame", "", 15, 0.21, 0, 0, 700, 1000, 0.071, 0)),
                new ElementConfig("Insulation / studs-c", new List<string> { "Light Steel Frame Cold Frame" }, () => Add_Element(true, "Insulation / studs-c", "", 150, 0.04, 50, 0.0058, 15, 1030, 3.750, 0.003)),
                new ElementConfig("External board", new List<string> { "Light Steel Frame Cold Frame" }, () => Add_Element(false, "External board", "", 20, 0.13, 0, 0, 500, 1600, 0.154, 0)),
                new ElementConfig("Render", new List<string> { "Light Steel Frame Cold Frame" }, () => Add_Element(false, "Render", "", 15, 0.5, 0, 0, 1600, 1000, 0.03, 0)),

                new ElementConfig("Plasterboard()", new List<string> { "Timber Framed warm Frame or Hybrid" }, () => Add_Element(false, "Plasterboard()", "", 12.5, 0.21, 0, 0, 700, 1000, 0.060, 0)),
                new ElementConfig("Vapour Control layer", new List<string> { "Timber Framed warm Frame or Hybrid" }, () => Add_Element(false, "Vapour Control layer", "", 0, 0, 0, 0, 0, 0, 0, 0)),
                new ElementConfig("insulation / Timber frame", new List<string> { "Timber Framed warm Frame or Hybrid" }, () => Add_Element(true, "insulation / Timber frame", "", 89, 0.04, 0.13, 0.15, 15, 1030, 2.225, 0.685)),
                new ElementConfig("Plywood Sheathing-H", new List<string> { "Timber Framed warm Frame or Hybrid" }, () => Add_Element(false, "Plywood Sheathing-H", "", 12, 0.13, 0, 0, 500, 1600, 0.092, 0)),
                new ElementConfig("Insulation", new List<string> { "Timber Framed warm Frame or Hybrid" }, () => Add_Element(false, "Insulation", "", 25, 0.025, 0, 0, 25, 1450, 1, 0)),
                new ElementConfig("Cavity Unventilated-H", new List<string> { "Timber Framed warm Frame or Hybrid" }, () => Add_Element(false, "Cavity Unventilated-H", "", 50, 0.18, 0, 0, 1, 1000, 0.18, 0)),
                new ElementConfig("Breather Membrane-H", new List<string> { "Timber Framed warm Frame or Hybrid" }, () => Add_Element(false, "Breather Membrane-H", "", 0, 0, 0, 0, 0, 0, 0, 0)),
                new ElementConfig("Brick Outer leaf-H", new List<string> { "Timber Framed warm Frame or Hybrid" }, () => Add_Element(false, "Brick Outer leaf-H", "", 105, 0.77, 0, 0, 1700, 800, 0.136, 0)),

                new ElementConfig("Plasterboard-H", new List<string> { "Timber Framed Insulation between Beams" }, () => Add_Element(false, "Plasterboard-H", "", 12.5, 0.21, 0, 0, 700, 1000, 0.060, 0)),
                new ElementConfig("Vapour Control layer-H", new List<string> { "Timber Framed Insulation between Beams" }, () => Add_Element(false, "Vapour Control layer-H", "", 0, 0, 0, 0, 0, 0, 0, 0)),
                new ElementConfig("insulation / flange", new List<string> { "Timber Framed Insulation between Beams" }, () => Add_Element(true, "insulation / flange", "", 40, 0.04, 0.13, 0.17, 12, 1030, 1, 0.308)),
                new ElementConfig("insulation / web", new List<string> { "Timber Framed Insulation between Beams" }, () => Add_Element(true, "insulation / web", "", 60, 0.04, 0.15, 0.04, 12, 1030, 1.5, 0.400)),
                new ElementConfig("insulation / flange2", new List<string> { "Timber Framed Insulation between Beams" }, () => Add_Element(true, "insulation / flange2", "", 40, 0.04, 0.13, 0.17, 12, 1030, 1, 0.308)),
                new ElementConfig("Plywood Sheathing", new List<string> { "Timber Framed Insulation between Beams" }, () => Add_Element(false, "Plywood Sheathing", "", 12, 0.13, 0, 0, 500, 1600, 0.092, 0)),
                new ElementConfig("Breather Membrane", new List<string> { "Timber Framed Insulation between Beams" }, () => Add_Element(false, "Breather Membrane", "", 0, 0, 0, 0, 0, 0, 0, 0)),
                new ElementConfig("Cavity Unventilated-", new List<string> { "Timber Framed Insulation between Beams" }, () => Add_Element(false, "Cavity Unventilated-", "", 50, 0.18, 0, 0, 1, 1000, 0.18, 0)),
                new ElementConfig("Brick Outer leaf()", new List<string> { "Timber Framed Insulation between Beams" }, () => Add_Element(false, "Brick Outer leaf()", "", 105, 0.77, 0, 0, 1700, 800, 0.136, 0)),

                new ElementConfig("Finish", new List<string> { "Light Steel Frame Warm Frame" }, () => Add_Element(false, "Finish", "", 2, 0.57, 0, 0, 1600, 1000, 0.004, 0)),
                new ElementConfig("Plasterboard-warm frame", new List<string> { "Light Steel Frame Warm Frame" }, () => Add_Element(false, "Plasterboard-warm frame", "", 15, 0.21, 0, 0, 700, 1000, 0.071, 0)),
                new ElementConfig("Vapour Control layer-w", new List<string> { "Light Steel Frame Warm Frame" }, () => Add_Element(false, "Vapour Control layer-w", "", 0, 0, 0, 0, 0, 0, 0, 0)),
                new ElementConfig("Airspace / studs", new List<string> { "Light Steel Frame Warm Frame" }, () => Add_Element(true, "Airspace / studs", "", 100, 0.18, 50, 0.0028, 1, 100, 0.18, 0.002)),
                new ElementConfig("OSB", new List<string> { "Light Steel Frame Warm Frame" }, () => Add_Element(false, "OSB", "", 20, 0.13, 0, 0, 650, 1700, 0.154, 0)),
                new ElementConfig("Insulation-w", new List<string> { "Light Steel Frame Warm Frame" }, () => Add_Element(false, "Insulation-w", "", 80, 0.04, 50, 0.0028, 15, 1030, 2, 0)),
                new ElementConfig("Cavity Unventilated-w", new List<string> { "Light Steel Frame Warm Frame" }, () => Add_Element(false, "Cavity Unventilated-w", "", 50, 0.18, 0, 0, 1, 1000, 0.18, 0)),
                new ElementConfig("Brick Outer leaf-w", new List<string> { "Light Steel Frame Warm Frame" }, () => Add_Element(false, "Brick Outer leaf-w", "", 102, 0.77, 0, 0, 1700, 800, 0.132, 0)),

                new ElementConfig("Finish", new List<string> { "Light Steel Frame Hybrid" }, () => Add_Element(false, "Finish", "", 2, 0.57, 0, 0, 1600, 1000, 0.004, 0)),
                new ElementConfig("Plasterboard-L", new List<string> { "Light Steel Frame Hybrid" }, () => Add_Element(false, "Plasterboard-L", "", 15, 0.21, 0, 0, 700, 1000, 0.071, 0)),
                new ElementConfig("Vapour Control layer-L", new List<string> { "Light Steel Frame Hybrid" }, () => Add_Element(false, "Vapour Control layer-L", "", 0, 0, 0, 0, 0, 0, 0, 0)),
                new ElementConfig("Insulation / studs", new List<string> { "Light Steel Frame Hybrid" }, () => Add_Element(true, "Insulation / studs", "", 100, 0.04, 50, 0.0028, 15, 1030, 2.5, 0.002)),
                new ElementConfig("OSB-L", new List<string> { "Light Steel Frame Hybrid" }, () => Add_Element(false, "OSB-L", "", 20, 0.13, 0, 0, 650, 1700, 0.154, 0)),
                new ElementConfig("Insulation-l", new List<string> { "Light Steel Frame Hybrid" }, () => Add_Element(false, "Insulation-l", "", 50, 0.04, 0, 0, 15, 1030, 1.25, 0)),
                new ElementConfig("Cavity Unventilated-l", new List<string> { "Light Steel Frame Hybrid" }, () => Add_Element(false, "Cavity Unventilated-l", "", 50, 0.18, 0, 0, 1, 1000, 0.18, 0)),
                new ElementConfig("Brickwork-l", new List<string> { "Light Steel Frame Hybrid" }, () => Add_Element(false, "Brickwork-l", "", 102, 0.77, 0, 0, 1700, 800, 0.132, 0)),

                new ElementConfig("Steel", new List<string> { "Twin Skin Metal Panel Bracket Systems" }, () => Add_Element(false, "Steel", "", 0.6, 50, 0, 0, 7800, 450, 0, 0)),
                new ElementConfig("Insulation", new List<string> { "Twin Skin Metal Panel Bracket Systems" }, () => Add_Element(false, "Insulation", "", 85, 0.04, 0, 0, 15, 1030, 2.125, 0)),
                new ElementConfig("Insulation / rail", new List<string> { "Twin Skin Metal Panel Bracket Systems" }, () => Add_Element(true, "Insulation / rail", "", 40, 0.04, 0.001, 0.0667, 1, 1030, 1, 0.215)),
                new ElementConfig("Steel-2", new List<string> { "Twin Skin Metal Panel Bracket Systems" }, () => Add_Element(false, "Steel-2", "", 0.6, 50, 0, 0, 7800, 450, 0, 0)),

                new ElementConfig("Plasterboard (standard wallboard)", new List<string> { "Structural Insulated Panels" }, () => Add_Element(false, "Plasterboard (standard wallboard)", "", 12.5, 0.21, 0, 0, 700, 1000, 0.060, 0)),
                new ElementConfig("Drylining - timber battens", new List<string> { "Structural Insulated Panels" }, () => Add_Element(true, "Drylining - timber battens", "", 22, 0.18, 0.13, 0.118, 1, 1000, 0.18, 0.169)),
                new ElementConfig("SIP - OSB", new List<string> { "Structural Insulated Panels" }, () => Add_Element(false, "SIP - OSB", "", 15, 0.13, 0, 0, 650, 1700, 0.115, 0)),
                new ElementConfig("SIP - insulation", new List<string> { "Structural Insulated Panels" }, () => Add_Element(true, "SIP - insulation", "", 100, 0.025, 0.13, 0.04, 20, 1030, 4, 0.769)),
                new ElementConfig("SIP - OSB-", new List<string> { "Structural Insulated Panels" }, () => Add_Element(false, "SIP - OSB-", "", 15, 0.13, 0, 0, 650, 1700, 0.115, 0)),
                new ElementConfig("Breather membrane", new List<string> { "Structural Insulated Panels" }, () => Add_Element(false, "Breather membrane", "", 0, 0, 0, 0, 0, 0, 0, 0)),
                new ElementConfig("SIP - OSB-2", new List<string> { "Structural Insulated Panels" }, () => Add_Element(false, "SIP - OSB", "", 15, 0.13, 0, 0, 650, 1700, 0.115, 0)),
                new ElementConfig("Cavity unventilated", new List<string> { "Structural Insulated Panels" }, () => Add_Element(false, "Cavity unventilated", "", 50, 0.18, 0, 0, 1, 1000, 0.18, 0)),
                new ElementConfig("Brick outer leaf", new List<string> { "Structural Insulated Panels" }, () => Add_Element(false, "Brick outer leaf", "", 103, 0.77, 0, 0, 1700, 800, 0.134, 0)),

                new ElementConfig("Wallboard (standard wallboard)", new List<string> { "Insulated Concrete FormWork" }, () => Add_Element(false, "Wallboard (standard wallboard)", "", 12.5, 0.21, 0, 0, 700, 1000, 0.060, 0)),
                new ElementConfig("EPS insulation", new List<string> { "Insulated Concrete FormWork" }, () => Add_Element(false, "EPS insulation", "", 60, 0.032, 0, 0, 20, 1030, 1.875, 0)),
                new ElementConfig("Reinforced concrete", new List<string> { "Insulated Concrete FormWork" }, () => Add_Element(false, "Reinforced concrete", "", 150, 2.3, 0, 0, 2300, 1000, 0.065, 0)),
                new ElementConfig("EPS insulation-2", new List<string> { "Insulated Concrete FormWork" }, () => Add_Element(false, "EPS insulation-2", "", 60, 0.032, 0, 0, 20, 1030, 1.875, 0)),
                new ElementConfig("Render (cement, sand)", new List<string> { "Insulated Concrete FormWork" }, () => Add_Element(false, "Render (cement, sand)", "", 20, 1.0, 0, 0, 1600, 1000, 0.02, 0)),

                new ElementConfig("Plasterboard (standard wallboard)", new List<string> { "Wall with Rainscreen Cladding" }, () => Add_Element(false, "Plasterboard (standard wallboard)", "", 12.5, 0.21, 0, 0, 700, 1000, 0.060, 0)),
                new ElementConfig("Cavity unventilated", new List<string> { "Wall with Rainscreen Cladding" }, () => Add_Element(false, "Cavity unventilated", "", 50, 0.18, 0, 0, 1, 1000, 0.18, 0)),
                new ElementConfig("Cement bonded particle board", new List<string> { "Wall with Rainscreen Cladding" }, () => Add_Element(false, "Cement bonded particle board", "", 12, 0.23, 0, 0, 1100, 1000, 0.052, 0)),
                new ElementConfig("insulation", new List<string> { "Wall with Rainscreen Cladding" }, () => Add_Element(false, "insulation", "", 50, 0.025, 0, 0, 20, 1030, 2, 0)),
                new ElementConfig("Cavity ventilated", new List<string> { "Wall with Rainscreen Cladding" }, () => Add_Element(false, "Cavity ventilated", "", 50, 0.13, 0, 0, 1, 1000, 0, 0)),
                new ElementConfig("rainscreen", new List<string> { "Wall with Rainscreen Cladding" }, () => Add_Element(false, "rainscreen", "", 3, 50, 0, 0, 7800, 450, 0, 0)),

                new ElementConfig("Plasterboard (standard wallboard)", new List<string> { "Internal Partition Wall" }, () => Add_Element(false, "Plasterboard (standard wallboard)", "", 12.5, 0.21, 0, 0, 700, 1000, 0.060, 0)),
                new ElementConfig("Cavity unventilated", new List<string> { "Internal Partition Wall" }, () => Add_Element(true, "Cavity unventilated", "", 75, 0.18, 0.13, 0.08, 1, 1000, 0.18, 0.577)),
                new ElementConfig("Plasterboard (standard wallboard)-2", new List<string> { "Internal Partition Wall" }, () => Add_Element(false, "Plasterboard (standard wallboard)-2", "", 12.5, 0.21, 0, 0, 700, 1000, 0.060, 0))
            };

            // Each table row holds a key name, a list of construction names (one per row here) and
            // a factory. Rows are scanned top to bottom, so their order within a construction
            // becomes the layer order, inside to outside as written. Construction strings must
            // equal uInfo.Type character for character, including their spellings. Suffixes such
            // as "-", "-H", "-w" or "()" keep keys distinct. Bridged rows carry a second path. For
            // example, airspace / plaster dabs has 15 with bridge conductivity 0.43 and bridge
            // resistance 0.0349, since 0.015 / 0.43 ≈ 0.0349, over a 0.20 portion. All-zero rows
            // such as Vapour control layer still add a named layer, with zero thickness and
            // resistance.
            if (uInfo != null)
            {
                // Add applicable layers
                foreach (var config in elementDefinitions)
                {
                    // When UseDefault is false or the Type matches no row, nothing is added and
                    // the wall keeps only its surface entries. The duplicate test compares the row
                    // key with the names already in the list, which grows as rows are added. The
                    // key and the created element's name can differ: the row keyed "SIP - OSB-2"
                    // builds an element named "SIP - OSB", and the search looks for the key.
                    if (uInfo.UseDefault && config.ApplicableTypes.Contains(uInfo.Type) && !wall.Elements.Any(el => el.Name == config.Name))
                    {
                        // The factory runs only here, so rows for other constructions never build
                        // an element.
                        wall.Elements.Add(config.CreateElement());
                    }
                }
            }

            // Ensure External Surface Resistance is correctly placed at the end
            var externalSurface = wall.Elements.FirstOrDefault(e => e.Name == "External Surface Resistance");
            // When no external entry is present, none is created, and the resistance step and
            // reordering are skipped.
            if (externalSurface != null)
            {
                // "Wall with Rainscreen Cladding" gets 0.13 and every other Type gets 0.04,
                // including a null Type, because the equality is then false. The internal surface
                // entry's value is not changed here.
                externalSurface.ThermalResistance = (uInfo.Type == "Wall with Rainscreen Cladding") ? 0.13 : 0.04;

                // The newly added layers were appended after both kept surface entries, so the
                // external entry is usually no longer last. For example, [Internal, External,
                // Plaster, Brick] becomes [Internal, Plaster, Brick, External]. The internal entry
                // stays wherever it already was.
                if (wall.Elements.IndexOf(externalSurface) != wall.Elements.Count - 1)
                {
                    // Remove takes out the first match and Add appends to the end. Because this
                    // pair runs only when the entry is not already last, an entry already at the
                    // end is not touched.
                    wall.Elements.Remove(externalSurface);
                    wall.Elements.Add(externalSurface);
                }
            }
        }

        // Helper class for clean iteration
        private class ElementConfig
        {
            /// <summary>
            /// This key is what the duplicate test searches for among existing element names; it is
            /// not necessarily the name the created element carries.
            /// </summary>
            public string Name { get; }
            /// <summary>
            /// Matched against uInfo.Type with List.Contains, which uses ordinary case-sensitive
            /// string equality.
            /// </summary>
            public List<string> ApplicableTypes { get; }
            /// <summary>
            /// A deferred factory: each invocation builds a new UElement, and the table stores no
            /// element objects itself.
            /// </summary>
            public Func<UElement> CreateElement { get; }

            /// <summary>
            /// All three values are set once here and exposed through get-only properties, so a row
            /// cannot be changed after the table is built.
            /// </summary>
            public ElementConfig(string name, List<string> applicableTypes, Func<UElement> createElement)
            {
                Name = name;
                ApplicableTypes = applicableTypes;
                CreateElement = createElement;
            }
        }
    }
}
