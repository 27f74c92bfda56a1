/*
 * Defines the value types that describe a billiards table setup, loads them from XML into a Proxy,
 * and draws an aiming hint with PathDrawer. Proxy.Load parses a document and hands its root to
 * LoadProxy, which passes each direct child element to a per-type loader; every number is parsed
 * with the invariant culture, and every value except Size falls back to zero or default when its
 * attribute or element is absent. LoadVector3 is the shared leaf loader, and it maps the file's Y
 * and Z onto the vector's Z and Y. Every Copy method returns a boxed struct that callers cast
 * back, and Proxy.Copy allocates fresh arrays so a copy never shares an array with its source.
 * PathDrawer allocates its buffers once in the constructor, then rewrites and uploads vertex
 * positions on every Draw call.
 */
using System;
using System.Xml.Linq;
using System.IO.Compression;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Materials;
using TomShane.Neoforce.Controls;
using Billiards.Base.Math;

namespace Billiards
{
    /// <summary>
    /// Represents a change in a <see cref="Sphere"/>'s position and rotation.
    /// </summary>
    public struct Coord : ICopyable
    {
        /// <summary>
        /// Gets or sets the 3d position.
        /// </summary>
        public Vector3 Pos;

        /// <summary>
        /// Gets or sets the 3d rotation.
        /// </summary>
        public Quaternion Rot;

        /// <summary>
        /// Gets or sets who sent this message.
        /// </summary>
        public byte GamerID;

        /// <summary>
        /// Returns an independent copy of this object.
        /// </summary>
        public object Copy()
        {
            // All three fields are value types, so a memberwise initializer already yields an
            // independent value; it comes back boxed, so callers cast it back to Coord.
            return new Coord()
            {
                Pos = Pos,
                Rot = Rot,
                GamerID = GamerID
            };
        }
    }

    /// <summary>
    /// Represents an axis angle rotation.
    /// </summary>
    public struct AxisAngle : ICopyable
    {
        /// <summary>
        /// Gets or sets the 3d axis.
        /// </summary>
        public Vector3 Axis;

        /// <summary>
        /// Gets or sets the angle.
        /// </summary>
        public float Angle;

        /// <summary>
        /// Returns an independent copy of this object.
        /// </summary>
        public object Copy()
        {
            // Both fields are value types, so copying them member by member gives a fully
            // independent AxisAngle.
            return new AxisAngle()
            {
                Axis = Axis,
                Angle = Angle
            };
        }
    }

    /// <summary>
    /// Represents a view of the game camera.
    /// </summary>
    public struct View : ICopyable
    {
        /// <summary>
        /// Gets or sets the camera's target position.
        /// </summary>
        public Vector3 Target;

        /// <summary>
        /// Gets or sets the camera's up vector.
        /// </summary>
        public Vector3 Top;

        /// <summary>
        /// Gets or sets the relative camera position when zoomed in.
        /// </summary>
        public Vector3 ZoomIn;

        /// <summary>
        /// Gets or sets the relative camera position when zoomed out.
        /// </summary>
        public Vector3 ZoomOut;

        /// <summary>
        /// Returns an independent copy of this object.
        /// </summary>
        public object Copy()
        {
            // All four vectors are structs, so this memberwise copy shares no state with the
            // source.
            return new View()
            {
                Target = Target,
                Top = Top,
                ZoomIn = ZoomIn,
                ZoomOut = ZoomOut
            };
        }
    }

    /// <summary>
    /// Represents a block of data used to build a game physics tree.
    /// </summary>
    public struct Proxy : ICopyable
    {
        /// <summary>
        /// One capsule per direct "Cushion" child of the root, in document order; LoadCapsule
        /// accepts both cushion and jaw IDs here.
        /// </summary>
        public Capsule[] Cushion;
        /// <summary>
        /// Balls and pockets are both loaded by LoadSphere from "Ball" and "Pocket" elements, so
        /// only the ID attribute distinguishes a ball sphere from a pocket sphere.
        /// </summary>
        public Sphere[] Ball, Pocket;
        /// <summary>
        /// Points read from "PottingTarget" elements through LoadVector3, so their Y and Z are
        /// swapped relative to the file.
        /// </summary>
        public Vector3[] PottingTarget;
        /// <summary>
        /// Filled from "PottingRange" elements in document order; nothing ties its length to
        /// PottingTarget's.
        /// </summary>
        public Range[] PottingRange;
        /// <summary>
        /// Normal is always Vector3.Up; only D comes from the file's Height attribute.
        /// </summary>
        public Plane Bed;
        public Vector3 RespotPoint;
        public SimParams SimParams;
        public View View;
        public Light Light;

        /// <summary>
        /// LoadProxy never sets this, so a loaded Proxy has 0 here; Copy only carries it over.
        /// </summary>
        public byte GamerID;
        /// <summary>
        /// Unlike every other value, this comes from a required attribute, so LoadProxy throws if
        /// the root lacks "Size".
        /// </summary>
        public float Size;

        /// <summary>
        /// Requires all five arrays to be non-null; a Proxy built by LoadProxy meets this because
        /// it always assigns them, possibly empty, whereas on a default Proxy the first Length
        /// access throws NullReferenceException.
        /// </summary>
        public object Copy()
        {
            Proxy proxy = new Proxy();

            // A new array is allocated rather than the reference copied, so edits to the copy's
            // cushions never reach the original.
            proxy.Cushion = new Capsule[Cushion.Length];
            for (int i = 0; i < Cushion.Length; i++)
            {
                proxy.Cushion[i] = (Capsule)Cushion[i].Copy();
            }

            proxy.Ball = new Sphere[Ball.Length];
            for (int i = 0; i < Ball.Length; i++)
            {
                proxy.Ball[i] = (Sphere)Ball[i].Copy();
            }

            proxy.Pocket = new Sphere[Pocket.Length];
            for (int i = 0; i < Pocket.Length; i++)
            {
                proxy.Pocket[i] = (Sphere)Pocket[i].Copy();
            }

            // Vector3 is a struct, so plain element assignment already copies each point.
            proxy.PottingTarget = new Vector3[PottingTarget.Length];
            for (int i = 0; i < PottingTarget.Length; i++)
            {
                proxy.PottingTarget[i] = PottingTarget[i];
            }

            proxy.PottingRange = new Range[PottingRange.Length];
            for (int i = 0; i < PottingRange.Length; i++)
            {
                proxy.PottingRange[i] = (Range)PottingRange[i].Copy();
            }

            // Plane and Vector3 are structs, so assignment copies them.
            proxy.Bed = Bed;
            proxy.RespotPoint = RespotPoint;

            // SimParams.Copy also copies its three nested ranges, so the whole parameter block is
            // duplicated.
            proxy.SimParams = (SimParams)this.SimParams.Copy();
            proxy.View = (View)this.View.Copy();
            proxy.Light = (Light)this.Light.Copy();

            proxy.GamerID = GamerID;
            proxy.Size = Size;

            return proxy;
        }

        /// <summary>
        /// A missing Minimum or Maximum stays 0; a present but malformed value makes float.Parse
        /// throw FormatException. The invariant culture makes "0.5" parse the same on any machine
        /// locale.
        /// </summary>
        private static Range LoadRange(XElement root)
        {
            Range data = new Range();

            XAttribute min = root.Attribute("Minimum");
            if (min != null)
                data.Minimum = float.Parse(min.Value, CultureInfo.InvariantCulture);

            XAttribute max = root.Attribute("Maximum");
            if (max != null)
                data.Maximum = float.Parse(max.Value, CultureInfo.InvariantCulture);

            return data;
        }

        /// <summary>
        /// Radius and Center default to 0 and the zero vector when absent. For example, ID="Ball3"
        /// yields ProxyID.Ball3.
        /// </summary>
        private static Sphere LoadSphere(XElement root)
        {
            Sphere sphere = new Sphere();

            XAttribute radius = root.Attribute("Radius");
            if (radius != null)
                sphere.Radius = float.Parse(radius.Value, CultureInfo.InvariantCulture);

            XAttribute id = root.Attribute("ID");
            if (id != null)
            {
                // Matching is exact and case-sensitive against the enum member names, and only
                // ball and pocket names are accepted here; "ball3", a cushion name or an unknown
                // value leaves ID at ProxyID's default.
                if (id.Value == ProxyID.WhiteBall.ToString())
                    sphere.ID = ProxyID.WhiteBall;
                else if (id.Value == ProxyID.Ball1.ToString())
                    sphere.ID = ProxyID.Ball1;
                else if (id.Value == ProxyID.Ball2.ToString())
                    sphere.ID = ProxyID.Ball2;
                else if (id.Value == ProxyID.Ball3.ToString())
                    sphere.ID = ProxyID.Ball3;
                else if (id.Value == ProxyID.Ball4.ToString())
                    sphere.ID = ProxyID.Ball4;
                else if (id.Value == ProxyID.Ball5.ToString())
                    sphere.ID = ProxyID.Ball5;
                else if (id.Value == ProxyID.Ball6.ToString())
                    sphere.ID = ProxyID.Ball6;
                else if (id.Value == ProxyID.Ball7.ToString())
                    sphere.ID = ProxyID.Ball7;
                else if (id.Value == ProxyID.Ball8.ToString())
                    sphere.ID = ProxyID.Ball8;
                else if (id.Value == ProxyID.Ball9.ToString())
                    sphere.ID = ProxyID.Ball9;
                else if (id.Value == ProxyID.Ball10.ToString())
                    sphere.ID = ProxyID.Ball10;
                else if (id.Value == ProxyID.Ball11.ToString())
                    sphere.ID = ProxyID.Ball11;
                else if (id.Value == ProxyID.Ball12.ToString())
                    sphere.ID = ProxyID.Ball12;
                else if (id.Value == ProxyID.Ball13.ToString())
                    sphere.ID = ProxyID.Ball13;
                else if (id.Value == ProxyID.Ball14.ToString())
                    sphere.ID = ProxyID.Ball14;
                else if (id.Value == ProxyID.Ball15.ToString())
                    sphere.ID = ProxyID.Ball15;
                else if (id.Value == ProxyID.Pocket1.ToString())
                    sphere.ID = ProxyID.Pocket1;
                else if (id.Value == ProxyID.Pocket2.ToString())
                    sphere.ID = ProxyID.Pocket2;
                else if (id.Value == ProxyID.Pocket3.ToString())
                    sphere.ID = ProxyID.Pocket3;
                else if (id.Value == ProxyID.Pocket4.ToString())
                    sphere.ID = ProxyID.Pocket4;
                else if (id.Value == ProxyID.Pocket5.ToString())
                    sphere.ID = ProxyID.Pocket5;
                else if (id.Value == ProxyID.Pocket6.ToString())
                    sphere.ID = ProxyID.Pocket6;
            }

            // Center goes through LoadVector3, so a file Y value lands in Center.Z.
            XElement center = root.Element("Center");
            if (center != null)
                sphere.Center = LoadVector3(center);

            return sphere;
        }

        /// <summary>
        /// Same pattern as LoadSphere, but the ID chain only recognizes the six cushion and twelve
        /// jaw names; any other value leaves the default ID.
        /// </summary>
        private static Capsule LoadCapsule(XElement root)
        {
            Capsule capsule = new Capsule();

            XAttribute radius = root.Attribute("Radius");
            if (radius != null)
                capsule.Radius = float.Parse(radius.Value, CultureInfo.InvariantCulture);

            XAttribute id = root.Attribute("ID");
            if (id != null)
            {
                if (id.Value == ProxyID.Cushion1.ToString())
                    capsule.ID = ProxyID.Cushion1;
                else if (id.Value == ProxyID.Cushion2.ToString())
                    capsule.ID = ProxyID.Cushion2;
                else if (id.Value == ProxyID.Cushion3.ToString())
                    capsule.ID = ProxyID.Cushion3;
                else if (id.Value == ProxyID.Cushion4.ToString())
                    capsule.ID = ProxyID.Cushion4;
                else if (id.Value == ProxyID.Cushion5.ToString())
                    capsule.ID = ProxyID.Cushion5;
                else if (id.Value == ProxyID.Cushion6.ToString())
                    capsule.ID = ProxyID.Cushion6;
                else if (id.Value == ProxyID.Jaw1L.ToString())
                    capsule.ID = ProxyID.Jaw1L;
                else if (id.Value == ProxyID.Jaw2L.ToString())
                    capsule.ID = ProxyID.Jaw2L;
                else if (id.Value == ProxyID.Jaw3L.ToString())
                    capsule.ID = ProxyID.Jaw3L;
                else if (id.Value == ProxyID.Jaw4L.ToString())
                    capsule.ID = ProxyID.Jaw4L;
                else if (id.Value == ProxyID.Jaw5L.ToString())
                    capsule.ID = ProxyID.Jaw5L;
                else if (id.Value == ProxyID.Jaw6L.ToString())
                    capsule.ID = ProxyID.Jaw6L;
                else if (id.Value == ProxyID.Jaw1R.ToString())
                    capsule.ID = ProxyID.Jaw1R;
                else if (id.Value == ProxyID.Jaw2R.ToString())
                    capsule.ID = ProxyID.Jaw2R;
                else if (id.Value == ProxyID.Jaw3R.ToString())
                    capsule.ID = ProxyID.Jaw3R;
                else if (id.Value == ProxyID.Jaw4R.ToString())
                    capsule.ID = ProxyID.Jaw4R;
                else if (id.Value == ProxyID.Jaw5R.ToString())
                    capsule.ID = ProxyID.Jaw5R;
                else if (id.Value == ProxyID.Jaw6R.ToString())
                    capsule.ID = ProxyID.Jaw6R;
            }

            // Begin and End each stay at the zero vector when their child element is missing,
            // which gives a zero-length capsule if both are absent.
            XElement begin = root.Element("Begin");
            if (begin != null)
                capsule.Begin = LoadVector3(begin);

            XElement end = root.Element("End");
            if (end != null)
                capsule.End = LoadVector3(end);

            return capsule;
        }

        /// <summary>
        /// The normal is fixed to Vector3.Up whatever the XML says; D is 0 when Height is missing.
        /// </summary>
        private static Plane LoadPlane(XElement root)
        {
            Plane plane = new Plane();
            plane.Normal = Vector3.Up;

            XAttribute height = root.Attribute("Height");
            if (height != null)
                plane.D = float.Parse(height.Value, CultureInfo.InvariantCulture);

            return plane;
        }

        /// <summary>
        /// Every scalar attribute is optional and nested ranges are child elements. For example, a
        /// SimParams element with Friction="0.2" and a StrengthRange child with Minimum="1" and
        /// Maximum="5" yields Friction 0.2 and a strength range of 1 to 5, with every other value
        /// 0.
        /// </summary>
        private static SimParams LoadSimParams(XElement root)
        {
            SimParams sp = new SimParams();

            XAttribute angularDamping = root.Attribute("AngularDamping");
            if (angularDamping != null)
                sp.AngularDamping = float.Parse(angularDamping.Value, CultureInfo.InvariantCulture);

            XAttribute ballRadius = root.Attribute("BallRadius");
            if (ballRadius != null)
                sp.BallRadius = float.Parse(ballRadius.Value, CultureInfo.InvariantCulture);

            XAttribute ballRestitution = root.Attribute("BallRestitution");
            if (ballRestitution != null)
                sp.BallRestitution = float.Parse(ballRestitution.Value, CultureInfo.InvariantCulture);

            XAttribute cushionRadius = root.Attribute("CushionRadius");
            if (cushionRadius != null)
                sp.CushionRadius = float.Parse(cushionRadius.Value, CultureInfo.InvariantCulture);

            XAttribute cushionRestitution = root.Attribute("CushionRestitution");
            if (cushionRestitution != null)
                sp.CushionRestitution = float.Parse(cushionRestitution.Value, CultureInfo.InvariantCulture);

            XAttribute defaultStrength = root.Attribute("DefaultStrength");
            if (defaultStrength != null)
                sp.DefaultStrength = float.Parse(defaultStrength.Value, CultureInfo.InvariantCulture);

            XAttribute density = root.Attribute("Density");
            if (density != null)
                sp.Density = float.Parse(density.Value, CultureInfo.InvariantCulture);

            XAttribute friction = root.Attribute("Friction");
            if (friction != null)
                sp.Friction = float.Parse(friction.Value, CultureInfo.InvariantCulture);

            XAttribute gravity = root.Attribute("Gravity");
            if (gravity != null)
                sp.Gravity = float.Parse(gravity.Value, CultureInfo.InvariantCulture);

            XAttribute linearDamping = root.Attribute("LinearDamping");
            if (linearDamping != null)
                sp.LinearDamping = float.Parse(linearDamping.Value, CultureInfo.InvariantCulture);

            XAttribute pocketRadius = root.Attribute("PocketRadius");
            if (pocketRadius != null)
                sp.PocketRadius = float.Parse(pocketRadius.Value, CultureInfo.InvariantCulture);

            XAttribute skinWidth = root.Attribute("SkinWidth");
            if (skinWidth != null)
                sp.SkinWidth = float.Parse(skinWidth.Value, CultureInfo.InvariantCulture);

            XAttribute sleepEnergyThreshold = root.Attribute("SleepEnergyThreshold");
            if (sleepEnergyThreshold != null)
                sp.SleepEnergyThreshold = float.Parse(sleepEnergyThreshold.Value, CultureInfo.InvariantCulture);

            XAttribute whiteballDensity = root.Attribute("WhiteballDensity");
            if (whiteballDensity != null)
                sp.WhiteballDensity = float.Parse(whiteballDensity.Value, CultureInfo.InvariantCulture);

            // The three ranges are child elements parsed by LoadRange, not attributes of
            // SimParams.
            XElement strength = root.Element("StrengthRange");
            if (strength != null)
                sp.StrengthRange = LoadRange(strength);

            XElement spin = root.Element("SpinRange");
            if (spin != null)
                sp.SpinRange = LoadRange(spin);

            XElement pitch = root.Element("PitchRange");
            if (pitch != null)
                sp.PitchRange = LoadRange(pitch);

            return sp;
        }

        /// <summary>
        /// Colour components and intensity are attributes, while the position is a child "Pos"
        /// element read through LoadVector3 with its Y and Z swapped.
        /// </summary>
        private static Light LoadLight(XElement root)
        {
            Light light = new Light();

            XAttribute r = root.Attribute("Red");
            if (r != null)
                light.Red = float.Parse(r.Value, CultureInfo.InvariantCulture);

            XAttribute g = root.Attribute("Green");
            if (g != null)
                light.Green = float.Parse(g.Value, CultureInfo.InvariantCulture);

            XAttribute b = root.Attribute("Blue");
            if (b != null)
                light.Blue = float.Parse(b.Value, CultureInfo.InvariantCulture);

            XAttribute i = root.Attribute("Intensity");
            if (i != null)
                light.Intensity = float.Parse(i.Value, CultureInfo.InvariantCulture);

            XElement pos = root.Element("Pos");
            if (pos != null)
                light.Pos = LoadVector3(pos);

            return light;
        }

        /// <summary>
        /// Each of the four vectors is an optional child element; missing ones stay at the zero
        /// vector.
        /// </summary>
        private static View LoadView(XElement root)
        {
            View view = new View();

            XElement target = root.Element("Target");
            if (target != null)
                view.Target = LoadVector3(target);

            XElement top = root.Element("Top");
            if (top != null)
                view.Top = LoadVector3(top);

            XElement zoomIn = root.Element("ZoomIn");
            if (zoomIn != null)
                view.ZoomIn = LoadVector3(zoomIn);

            XElement zoomOut = root.Element("ZoomOut");
            if (zoomOut != null)
                view.ZoomOut = LoadVector3(zoomOut);

            return view;
        }

        /// <summary>
        /// XDocument.Load accepts a file path or URI, and a missing file or malformed XML throws
        /// before any parsing here.
        /// </summary>
        public static Proxy Load(string uri)
        {
            XDocument doc = XDocument.Load(uri);
            return LoadProxy(doc.Root);
        }

        /// <summary>
        /// Only direct children of root are examined, because Elements and Element do not search
        /// deeper.
        /// </summary>
        public static Proxy LoadProxy(XElement root)
        {
            Proxy proxy = new Proxy();

            // Elements returns an empty sequence, not null, when nothing matches, so this array is
            // always assigned and is simply empty when no Cushion children exist.
            IEnumerable<XElement> cushion = root.Elements("Cushion");
            if (cushion != null)
            {
                List<Capsule> temp = new List<Capsule>();
                foreach (var item in cushion)
                {
                    temp.Add(LoadCapsule(item));
                }
                proxy.Cushion = temp.ToArray();
            }

            // Ball elements are collected in document order, so array index follows file order
            // rather than ID.
            IEnumerable<XElement> ball = root.Elements("Ball");
            if (ball != null)
            {
                List<Sphere> temp = new List<Sphere>();
                foreach (var item in ball)
                {
                    temp.Add(LoadSphere(item));
                }
                proxy.Ball = temp.ToArray();
            }

            IEnumerable<XElement> pocket = root.Elements("Pocket");
            if (pocket != null)
            {
                List<Sphere> temp = new List<Sphere>();
                foreach (var item in pocket)
                {
                    temp.Add(LoadSphere(item));
                }
                proxy.Pocket = temp.ToArray();
            }

            IEnumerable<XElement> targets = root.Elements("PottingTarget");
            if (targets != null)
            {
                List<Vector3> temp = new List<Vector3>();
                foreach (var item in targets)
                {
                    temp.Add(LoadVector3(item));
                }
                proxy.PottingTarget = temp.ToArray();
            }

            IEnumerable<XElement> ranges = root.Elements("PottingRange");
            if (ranges != null)
            {
                List<Range> temp = new List<Range>();
                foreach (var item in ranges)
                {
                    temp.Add(LoadRange(item));
                }
                proxy.PottingRange = temp.ToArray();
            }

            // Without a Bed element, Bed stays a default Plane with a zero normal, not the Up
            // normal that LoadPlane sets.
            XElement bed = root.Element("Bed");
            if (bed != null)
            {
                proxy.Bed = LoadPlane(bed);
            }

            XElement respotPoint = root.Element("RespotPoint");
            if (respotPoint != null)
            {
                proxy.RespotPoint = LoadVector3(respotPoint);
            }

            // Without a SimParams element, every simulation value, including all three ranges,
            // stays 0.
            XElement simParams = root.Element("SimParams");
            if (simParams != null)
            {
                proxy.SimParams = LoadSimParams(simParams);
            }

            XElement view = root.Element("View");
            if (view != null)
            {
                proxy.View = LoadView(view);
            }

            XElement light = root.Element("Light");
            if (light != null)
            {
                proxy.Light = LoadLight(light);
            }

            // The explicit XAttribute-to-float conversion parses with XmlConvert, which is
            // culture-independent, and throws ArgumentNullException when the Size attribute is
            // absent.
            proxy.Size = (float)root.Attribute("Size");

            return proxy;
        }

        /// <summary>
        /// A missing attribute leaves its component at 0. For example, X="1" Y="2" Z="3" produces
        /// Vector3(1, 3, 2).
        /// </summary>
        public static Vector3 LoadVector3(XElement root)
        {
            Vector3 vector = new Vector3();

            XAttribute x = root.Attribute("X");
            if (x != null)
                vector.X = float.Parse(x.Value, CultureInfo.InvariantCulture);
            // The file's Y attribute is written into vector.Z.
            XAttribute y = root.Attribute("Y");
            if (y != null)
                vector.Z = float.Parse(y.Value, CultureInfo.InvariantCulture);
            // The file's Z attribute is written into vector.Y, completing the swap.
            XAttribute z = root.Attribute("Z");
            if (z != null)
                vector.Y = float.Parse(z.Value, CultureInfo.InvariantCulture);

            return vector;
        }
    }

    /// <summary>
    /// Represents a padded line-segment with variable radius.
    /// </summary>
    public struct Capsule : ICopyable
    {
        /// <summary>
        /// Gets or sets the start position of the capsule.
        /// </summary>
        public Vector3 Begin;

        /// <summary>
        /// Gets or sets the end position of the capsule.
        /// </summary>
        public Vector3 End;

        /// <summary>
        /// Gets or sets the capsule radius.
        /// </summary>
        public float Radius;

        /// <summary>
        /// Gets or sets the game identifier.
        /// </summary>
        public ProxyID ID;

        /// <summary>
        /// Returns an independent copy of this object.
        /// </summary>
        public object Copy()
        {
            // All fields are values, so this memberwise copy is fully independent.
            return new Capsule()
            {
                Begin = Begin,
                End = End,
                Radius = Radius,
                ID = ID
            };
        }
    }

    /// <summary>
    /// Represents a ball with Center and Radius.
    /// </summary>
    public struct Sphere : ICopyable
    {
        /// <summary>
        /// Gets or sets the center of the sphere.
        /// </summary>
        public Vector3 Center;

        /// <summary>
        /// Gets or sets the sphere radius.
        /// </summary>
        public float Radius;

        /// <summary>
        /// Gets or sets the game identifier.
        /// </summary>
        public ProxyID ID;

        /// <summary>
        /// Memberwise copy of value fields, returned boxed for ICopyable callers.
        /// </summary>
        public object Copy()
        {
            return new Sphere()
            {
                Center = Center,
                Radius = Radius,
                ID = ID
            };
        }
    }

    /// <summary>
    /// Represents a range with Minimum and Maximum.
    /// </summary>
    public struct Range : ICopyable
    {
        /// <summary>
        /// Gets or sets the minimum of the range.
        /// </summary>
        public float Minimum;

        /// <summary>
        /// Gets or sets the maximum of the range.
        /// </summary>
        public float Maximum;

        /// <summary>
        /// Memberwise copy of two floats, returned boxed for ICopyable callers.
        /// </summary>
        public object Copy()
        {
            return new Range()
            {
                Minimum = Minimum,
                Maximum = Maximum
            };
        }
    }

    /// <summary>
    /// Holds simulation settings read by LoadSimParams; any value absent from the file is 0, and no
    /// value is range-checked on load.
    /// </summary>
    public struct SimParams : ICopyable
    {
        /// <summary>
        /// Gets or sets the range of the strike strength.
        /// </summary>
        public Range StrengthRange;

        /// <summary>
        /// Gets or sets the range of the top and back spin.
        /// </summary>
        public Range SpinRange;

        /// <summary>
        /// Specifies the angle of the strike.
        /// </summary>
        public Range PitchRange;

        /// <summary>
        /// Each scalar field from here on is filled from the SimParams attribute of the same name,
        /// or stays 0 when it is absent.
        /// </summary>
        public float AngularDamping;

        public float BallRadius;

        public float BallRestitution;

        public float CushionRadius;

        public float CushionRestitution;

        public float DefaultStrength;

        public float Density;

        public float Friction;

        public float Gravity;

        public float LinearDamping;

        public float PocketRadius;

        public float SkinWidth;

        public float SleepEnergyThreshold;

        public float WhiteballDensity;

        /// <summary>
        /// Range is a struct, so the nested Copy calls give the same result as plain assignment;
        /// either way the new block shares nothing with the source.
        /// </summary>
        public object Copy()
        {
            return new SimParams()
            {
                StrengthRange = (Range)StrengthRange.Copy(),
                SpinRange = (Range)SpinRange.Copy(),
                PitchRange = (Range)PitchRange.Copy(),
                AngularDamping = AngularDamping,
                BallRadius = BallRadius,
                BallRestitution = BallRestitution,
                CushionRadius = CushionRadius,
                CushionRestitution = CushionRestitution,
                DefaultStrength = DefaultStrength,
                Density = Density,
                Friction = Friction,
                Gravity = Gravity,
                LinearDamping = LinearDamping,
                PocketRadius = PocketRadius,
                SkinWidth = SkinWidth,
                SleepEnergyThreshold = SleepEnergyThreshold,
                WhiteballDensity = WhiteballDensity
            };
        }
    }

    /// <summary>
    /// Represents a light source.
    /// </summary>
    public struct Light : ICopyable
    {
        /// <summary>
        /// Gets or sets the 3d position of the light relative to the table center.
        /// </summary>
        public Vector3 Pos;

        /// <summary>
        /// Gets or sets the red luminance.
        /// </summary>
        public float Red;

        /// <summary>
        /// Gets or sets the green luminance.
        /// </summary>
        public float Green;

        /// <summary>
        /// Gets or sets the blue luminance.
        /// </summary>
        public float Blue;

        /// <summary>
        /// Gets or sets the intensity of the light.
        /// </summary>
        public float Intensity;

        /// <summary>
        /// All fields are values, so this memberwise copy is independent of the source light.
        /// </summary>
        public object Copy()
        {
            return new Light()
            {
                Pos = Pos,
                Red = Red,
                Green = Green,
                Blue = Blue,
                Intensity = Intensity
            };
        }
    }

    /// <summary>
    /// Draws the aiming hint as up to five four-vertex triangle strips: one between two samples of
    /// a quadratic curve, two along the ball-to-target direction, and two along the part of the hit
    /// vector perpendicular to that direction. The constructor must run before Draw, because it
    /// creates every buffer and the effect that Draw only refills and uses.
    /// </summary>
    class PathDrawer
    {
        /// <summary>
        /// Four vertices in a triangle strip give two triangles, which is why each draw call passes
        /// vertexCount - 2.
        /// </summary>
        private const int vertexCount = 4;

        private GraphicsDevice device;

        /// <summary>
        /// vbuff holds the curve strip; ltvbuff and rtvbuff hold the two strips along the target
        /// direction; lrvbuff and rrvbuff hold the two perpendicular strips. Each is paired with
        /// the vertex array of the same prefix.
        /// </summary>
        private VertexBuffer vbuff, ltvbuff, rtvbuff, lrvbuff, rrvbuff;
        private VertexPositionColor[] vdata, ltvdata, rtvdata, lrvdata, rrvdata;

        private BasicEffect effect;

        /// <summary>
        /// MakeBezier is applied once in the constructor, and Draw then replaces only the control
        /// points on each call.
        /// </summary>
        private QuadraticCurve path = new QuadraticCurve();

        /// <summary>
        /// Every vertex starts at the origin in LightGray. Draw only ever rewrites positions, so
        /// every strip stays LightGray.
        /// </summary>
        public PathDrawer(GraphicsDevice device)
        {
            this.device = device;
            path.MakeBezier();

            vbuff = new VertexBuffer(device, typeof(VertexPositionColor), vertexCount, BufferUsage.None);
            vdata = new VertexPositionColor[vertexCount];

            for (int i = 0; i < vertexCount; i++)
            {
                vdata[i] = new VertexPositionColor(Vector3.Zero, Color.LightGray);
            }

            ltvbuff = new VertexBuffer(device, typeof(VertexPositionColor), vertexCount, BufferUsage.None);
            rtvbuff = new VertexBuffer(device, typeof(VertexPositionColor), vertexCount, BufferUsage.None);
            lrvbuff = new VertexBuffer(device, typeof(VertexPositionColor), vertexCount, BufferUsage.None);
            rrvbuff = new VertexBuffer(device, typeof(VertexPositionColor), vertexCount, BufferUsage.None);

            ltvdata = new VertexPositionColor[vertexCount];
            rtvdata = new VertexPositionColor[vertexCount];
            lrvdata = new VertexPositionColor[vertexCount];
            rrvdata = new VertexPositionColor[vertexCount];

            for (int i = 0; i < vertexCount; i++)
            {
                ltvdata[i] = new VertexPositionColor(Vector3.Zero, Color.LightGray);
                rtvdata[i] = new VertexPositionColor(Vector3.Zero, Color.LightGray);
                lrvdata[i] = new VertexPositionColor(Vector3.Zero, Color.LightGray);
                rrvdata[i] = new VertexPositionColor(Vector3.Zero, Color.LightGray);
            }

            // VertexColorEnabled makes the effect use the per-vertex LightGray colour.
            effect = new BasicEffect(device);
            effect.VertexColorEnabled = true;
        }

        /// <summary>
        /// scale picks the arrow length factor through Lerp(2, 5, scale), so 0 gives 2, 0.5 gives
        /// 3.5 and 1 gives 5. The left and right matrices rotate about Up by plus and minus 135
        /// degrees, which turns a forward unit direction into offsets pointing backward and to
        /// either side.
        /// </summary>
        public void Draw(float scale, BallPath hintPath, Vector3 hintBall, Vector3 hintTarget, Vector3 hitVec, Matrix view)
        {
            float vertexSize = MathHelper.Lerp(2, 5, scale);
            Matrix left = Matrix.CreateFromAxisAngle(Vector3.Up, (MathHelper.Pi - MathHelper.PiOver4));
            Matrix right = Matrix.CreateFromAxisAngle(Vector3.Up, -(MathHelper.Pi - MathHelper.PiOver4));

            // The curve's three control points come from hintPath.P1 to P3, each with w set to 1.
            path.ControlPoints = new Vector4[]{
                new Vector4(hintPath.P1.X, hintPath.P1.Y, hintPath.P1.Z, 1),
                new Vector4(hintPath.P2.X, hintPath.P2.Y, hintPath.P2.Z, 1),
                new Vector4(hintPath.P3.X, hintPath.P3.Y, hintPath.P3.Z, 1)
            };

            // The loop runs for i = 0 and i = 2, so the curve is evaluated only at s = 0 and s =
            // 1, and each sample contributes a left and a right vertex.
            for (int i = 0; i < vertexCount; i += 2)
            {
                float s = i / 2f;
                Vector3 p = path.GetInterpolatedValue(s);
                Vector3 d = path.GetInterpolatedDerivative(s);
                // The derivative is normalized so that each side offset has unit length; a zero
                // derivative would yield NaN positions.
                d.Normalize();

                vdata[i].Position = p + Vector3.Transform(d, right);
                vdata[i + 1].Position = p + Vector3.Transform(d, left);
            }

            float dot = 0;
            // hintDir is the unit ball-to-target direction, and l and r are the unit side offsets
            // derived from it.
            Vector3 hintDir = hintTarget - hintBall;
            hintDir.Normalize();
            Vector3 l = Vector3.Transform(hintDir, left);
            Vector3 r = Vector3.Transform(hintDir, right);
            Vector3 p1 = hintBall;

            // The first two vertices of both target strips sit at the hint ball: the left strip
            // gets the offset on its first vertex, the right strip on its second.
            ltvdata[0].Position = p1 + l;
            ltvdata[1].Position = p1;

            rtvdata[0].Position = p1;
            rtvdata[1].Position = p1 + r;

            // dot is the signed length of hitVec's projection on the unit target direction.
            dot = Vector3.Dot(hitVec, hintDir);
            // The unnormalized ball-to-target vector is scaled, so the length grows with distance.
            // For example, with vertexSize 2, dot 0.5 and a target 10 units away, p1 lands 2 × 0.5
            // × 10 = 10 units from the ball, right on the target.
            p1 = hintBall + vertexSize * dot * (hintTarget - hintBall);

            ltvdata[2].Position = p1 + l;
            ltvdata[3].Position = p1;

            rtvdata[2].Position = p1;
            rtvdata[3].Position = p1 + r;

            // The perpendicular strips are recomputed only for a positive projection. Otherwise
            // their arrays keep the previous positions, but the matching check before drawing
            // skips them.
            if (dot > 0)
            {
                // By the vector triple product, hintDir × (hitVec × hintDir) equals hitVec minus
                // its component along the unit hintDir, so perpDir is the sideways part of hitVec.
                // For example, hintDir (1,0,0) and hitVec (0.6,0,0.8) give perpDir (0,0,0.8), mag
                // 0.8 and dot 0.6.
                Vector3 perp = Vector3.Cross(hitVec, hintDir);
                Vector3 perpDir = Vector3.Cross(hintDir, perp);
                float mag = perpDir.Length();
                // mag is taken before normalizing, because it scales the strip length below; if
                // hitVec is parallel to hintDir, perpDir is zero and normalizing it yields NaN.
                perpDir.Normalize();

                l = Vector3.Transform(perpDir, left);
                r = Vector3.Transform(perpDir, right);
                p1 = hintBall;

                lrvdata[0].Position = p1 + l;
                lrvdata[1].Position = p1;

                rrvdata[0].Position = p1;
                rrvdata[1].Position = p1 + r;

                // The length is vertexSize × mag × the ball-to-target distance. Continuing the
                // example above with vertexSize 2 and a distance of 10, the end point lies 2 × 0.8
                // × 10 = 16 units from the ball along perpDir.
                p1 = hintBall + vertexSize * mag * perpDir * (hintTarget - hintBall).Length();

                lrvdata[2].Position = p1 + l;
                lrvdata[3].Position = p1;

                rrvdata[2].Position = p1;
                rrvdata[3].Position = p1 + r;
            }

            // The aspect ratio is read from the current viewport on each call, so the projection
            // follows viewport resizes.
            var aspect = (float)device.Viewport.Width / device.Viewport.Height;

            effect.View = view;
            // A fixed 45-degree field of view with near and far planes of 1 and 10000 is rebuilt
            // on every call; World is never set, so vertex positions are used as given.
            effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspect, 1.0f, 10000.0f);
            // Alpha 0.5 applies to every strip drawn in this call.
            effect.Alpha = 0.5f;

            // The curve strip and both target strips are always drawn, and the perpendicular pair
            // only under the same dot > 0 condition that recomputed them.
            Draw(vbuff, vdata, vertexCount);
            Draw(ltvbuff, ltvdata, vertexCount);
            Draw(rtvbuff, rtvdata, vertexCount);

            if (dot > 0)
            {
                Draw(lrvbuff, lrvdata, vertexCount);
                Draw(rrvbuff, rrvdata, vertexCount);
            }
        }

        /// <summary>
        /// The parameters vbuff, vdata and vertexCount shadow the field and constant of the same
        /// names, so this helper works only on the buffer and array it is given. The whole array is
        /// uploaded with SetData on every call before the buffer is bound.
        /// </summary>
        private void Draw(VertexBuffer vbuff, VertexPositionColor[] vdata, int vertexCount)
        {
            vbuff.SetData(vdata);

            device.SetVertexBuffers(new VertexBufferBinding(vbuff));

            foreach (var pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Each effect pass draws vertexCount - 2 triangles starting at vertex 0, which is
                // two triangles for the four-vertex strips.
                device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, vertexCount - 2);
            }
        }
    }
}
