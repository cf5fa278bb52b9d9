/*
 * Turns a cosmetic look identifier into geometry by matching it against fixed strings and, for
 * each match, adding cubes, cylinders and spheres to the given Kit, coloured either with plain
 * colours or with palette materials. BuildPrizeThirdRing returns true once it has built a look and
 * passes any unmatched look to BuildPrizeThirdRingChapter2, so these methods form a chain that is
 * tried in order. BodyColoursThirdRingChapter2 works the same way for shirt colours: it fills its
 * out parameter for the looks it knows and passes the rest to BodyColoursThirdRingChapter3.
 */
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Player
{
    /// <summary>
    /// Unity-facing appearance mapping for purchased cosmetics.
    /// </summary>
    public static partial class CosmeticLooks
    {
        /// <summary>
        /// Each case adds every piece of its look to k and then returns true. The result for an
        /// unknown look comes from the next method in the chain, not from this one.
        /// </summary>
        static bool BuildPrizeThirdRing(string look, Kit k, GreyboxPalette palette)
        {
            // A C# string switch compares exact, case-sensitive strings. A null look matches no
            // case, so it falls to the default branch and is passed on down the chain.
            switch (look)
            {
                // The loop runs for side equal to -1, 0 and 1, which gives three strips. The
                // middle strip gets offset 0 and rotation 0, while the outer two get mirrored
                // offsets and opposite rotations.
                case "market_cap": PeakCap(k, new Color(.25f,.6f,.35f), Cream); for (int side=-1;side<=1;side++) k.Cube(Cream, side*.16f,.2f,0,.05f,.24f,.66f, 0,0,side*-20f); return true;
                // Color.Lerp toward black by .3 makes the small badge a darker shade of Coin, so
                // it stays visible against the coin disc.
                case "coin_cap": PeakCap(k, new Color(.2f,.5f,.45f), new Color(.15f,.35f,.32f)); k.Cyl(Coin,0,.24f,.27f,.14f,.012f,.14f,70,0,0); k.Cube(Color.Lerp(Coin,Color.black,.3f),0,.245f,.285f,.03f,.07f,.004f,-20,0,0); return true;
                case "ideas_cap": PeakCap(k, Lemon, new Color(.95f,.65f,.15f)); k.Sphere(palette.Get(new Color(1f,.95f,.6f),true),0,.36f,-.02f,.14f,.16f,.14f); k.Cyl(Ink,0,.29f,-.02f,.08f,.02f,.08f,0,0,0); return true;
                case "antenna_cap": PeakCap(k, new Color(.35f,.75f,.7f), Ink); k.Cyl(Ink,0,.42f,-.02f,.02f,.1f,.02f,0,0,0); k.Sphere(palette.Get(new Color(1f,.3f,.3f),true),0,.54f,-.02f,.06f,.06f,.06f); return true;
                case "team_cap": PeakCap(k, Sky, Navy); k.Cube(Cream,0,.22f,.3f,.12f,.12f,.01f,-30f,0,0); return true;
                // The loop walks eight 45° steps on a circle of radius .3, but only even i adds a
                // cube. That leaves four squares at 0°, 90°, 180° and 270°, each turned to face
                // outward by i*45.
                case "chess_cap": PeakCap(k, Cream, Ink); for (int i=0;i<8;i++) { float a=i*45f*Mathf.Deg2Rad; if(i%2==0) k.Cube(Ink,Mathf.Sin(a)*.3f,.18f,Mathf.Cos(a)*.3f-.01f,.12f,.12f,.02f,0,i*45f,0); } return true;
                case "council_cap": PeakCap(k, new Color(.15f,.3f,.65f), new Color(.1f,.2f,.45f)); k.Sphere(Coin,0,.23f,.28f,.1f,.12f,.02f); return true;
                case "press_cap": PeakCap(k, new Color(.6f,.6f,.62f), Ink); k.Cube(Cream,.17f,.22f,.22f,.1f,.13f,.01f,-20,35,0); return true;
                case "lock_cap": PeakCap(k, Ink, new Color(.3f,.3f,.35f)); k.Cube(Coin,0,.2f,.29f,.11f,.09f,.02f,-20,0,0); k.Cyl(Coin,0,.26f,.28f,.07f,.01f,.07f,70,0,0); return true;
                // Twelve cubes are placed 30° apart. Even i uses Ink and odd i uses Cream, so the
                // ring alternates between the two colours.
                case "traffic_cap": k.Cyl(Cream,0,.24f,-.01f,.64f,.08f,.64f,0,0,0); for (int i=0;i<12;i++) { float a=i*30f*Mathf.Deg2Rad; k.Cube(i%2==0?Ink:Cream,Mathf.Sin(a)*.32f,.2f,Mathf.Cos(a)*.32f-.01f,.17f,.06f,.02f,0,i*30f,0); } k.Cube(Ink,0,.15f,.3f,.38f,.03f,.16f,-10,0,0); return true;
                case "kitchen_hat": k.Cyl(Color.white,0,.2f,-.03f,.7f,.1f,.7f,0,0,0); k.Cyl(Color.white,0,.36f,-.02f,.6f,.1f,.6f,0,0,0); k.Sphere(Color.white,0,.52f,-.01f,.66f,.3f,.66f); return true;
                // Both white cubes share one position. One is wide and flat and the other tall and
                // narrow, so together they form a plus sign.
                case "health_cap": PeakCap(k, new Color(.3f,.55f,.85f), new Color(.2f,.4f,.7f)); k.Cube(Color.white,0,.23f,.285f,.1f,.03f,.01f,-20,0,0); k.Cube(Color.white,0,.23f,.285f,.03f,.1f,.01f,-20,0,0); return true;
                case "lightning_headband": k.Cyl(new Color(.15f,.6f,.85f),0,.12f,-.01f,.64f,.04f,.64f,0,0,0); k.Cube(palette.Get(new Color(1f,.85f,.2f),true),.015f,.14f,.32f,.04f,.07f,.01f,0,0,-25); k.Cube(palette.Get(new Color(1f,.85f,.2f),true),-.015f,.09f,.32f,.04f,.07f,.01f,0,0,-25); return true;
                // s takes only -1 and 1, which gives two side pieces with mirrored position and
                // tilt.
                case "focus_headband": k.Cube(new Color(.55f,.35f,.8f),0,.3f,.02f,.5f,.04f,.06f,0,0,0); for (int s=-1;s<=1;s+=2) k.Cube(new Color(.55f,.35f,.8f),s*.27f,.18f,.02f,.04f,.24f,.06f,0,0,s*-25); k.Cube(palette.Get(new Color(1f,.88f,.35f),true),.12f,.33f,.05f,.07f,.07f,.02f,0,0,45); return true;
                case "ranger_cap": PeakCap(k, new Color(.3f,.5f,.3f), new Color(.2f,.35f,.2f)); k.Cube(new Color(.55f,.8f,.35f),0,.23f,.285f,.08f,.1f,.01f,-20,0,45); return true;
                case "garden_straw_hat": k.Cyl(Straw,0,.2f,0,1f,.015f,1f,0,0,0); k.Cyl(Straw,0,.3f,0,.54f,.1f,.54f,0,0,0); k.Cyl(new Color(.85f,.25f,.2f),0,.23f,0,.55f,.03f,.55f,0,0,0); return true;
                // Five cubes sit 72° apart, starting at 15°. That puts them at 15°, 87°, 159°,
                // 231° and 303° on a radius of .2.
                case "star_cap": PeakCap(k, Navy, Ink); for (int i=0;i<5;i++) { float a=(i*72f+15f)*Mathf.Deg2Rad; k.Cube(palette.Get(new Color(1f,.9f,.4f),true),Mathf.Sin(a)*.2f,.36f,Mathf.Cos(a)*.2f-.01f,.05f,.01f,.05f,0,45,0); } return true;
                case "writing_beret":
                case "film_beret":
                    // Both berets share one shape. Only the colour differs: writing_beret is green
                    // and film_beret is Ink.
                    Color beret = look=="writing_beret" ? new Color(.2f,.45f,.3f) : Ink;
                    k.Sphere(beret,.04f,.24f,0,.72f,.16f,.7f); k.Cyl(beret,0,.2f,0,.58f,.03f,.58f,0,0,0); k.Cyl(beret,.04f,.33f,0,.04f,.03f,.04f,0,0,0); return true;
                case "study_glasses":
                case "film_sunglasses":
                    Color frame = look=="study_glasses" ? new Color(.45f,.28f,.15f) : Ink;
                    // The glass is a palette material rather than a plain colour, so each lens
                    // goes through Kit's Material overload.
                    Material glass = look=="study_glasses" ? palette.Get(new Color(.85f,.93f,1f),false) : palette.Get(new Color(.12f,.12f,.16f),false);
                    // For each side, the lens cylinder sits slightly in front of the frame
                    // cylinder (.31 against .3) and is slightly smaller, so the frame shows as a
                    // rim around it.
                    for (int side=-1;side<=1;side+=2) { k.Cyl(frame,side*.11f,.04f,.3f,.17f,.012f,.17f,90,0,0); k.Cyl(glass,side*.11f,.04f,.31f,.14f,.008f,.14f,90,0,0); }
                    k.Cube(frame,0,.05f,.31f,.06f,.015f,.01f,0,0,0); return true;
                case "theatre_bow_tie": for (int side=-1;side<=1;side+=2) k.Cube(new Color(.45f,.18f,.55f),side*.06f,-.02f,.25f,.1f,.08f,.03f,0,0,side*15f); k.Sphere(new Color(1f,.8f,.3f),0,-.02f,.26f,.05f,.05f,.04f); return true;
                case "theatre_scarf":
                case "story_scarf":
                case "milky_way_scarf":
                    // These nested ternaries pick the colour by look. Any look that is not
                    // theatre_scarf or story_scarf, which here means milky_way_scarf, gets Navy.
                    // The band colours are chosen the same way on the next line.
                    Color scarf = look=="theatre_scarf" ? Garnet : look=="story_scarf" ? new Color(.95f,.6f,.2f) : Navy;
                    Color band = look=="theatre_scarf" ? new Color(1f,.8f,.3f) : look=="story_scarf" ? new Color(.3f,.5f,.85f) : new Color(.55f,.4f,.8f);
                    k.Cyl(scarf,0,.02f,0,.55f,.05f,.55f,0,0,0); k.Cube(scarf,.1f,-.14f,.24f,.1f,.26f,.04f,-12f,0,8);
                    // Three band strips step down by .08 from y -.06 and carry the same tilt as
                    // the hanging scarf end.
                    for (int i=0;i<3;i++) k.Cube(band,.1f,-.06f-i*.08f,.262f,.1f,.025f,.01f,-12f,0,8);
                    // Only milky_way_scarf adds six small spheres, set 60° apart on a radius of
                    // .28 around the neck ring.
                    if (look=="milky_way_scarf") for (int i=0;i<6;i++) { float a=i*60f*Mathf.Deg2Rad; k.Sphere(palette.Get(new Color(1f,.95f,.8f),true),Mathf.Sin(a)*.28f,.04f,Mathf.Cos(a)*.28f,.025f,.025f,.025f); }
                    return true;
                case "green_neckerchief":
                case "kitchen_neckerchief":
                case "green_check_neckerchief":
                    // Only kitchen_neckerchief is red. Both green looks share Grass and differ
                    // only in the squares added below.
                    Color neck = look=="kitchen_neckerchief" ? new Color(.85f,.2f,.2f) : Grass;
                    k.Cyl(neck,0,.02f,0,.53f,.04f,.53f,0,0,0); k.Cube(neck,0,-.07f,.24f,.18f,.16f,.03f,-15f,0,45);
                    // This branch runs for kitchen_neckerchief and green_check_neckerchief. With
                    // integer division i/2, i=0..3 gives the four squares (-.03,-.05), (.03,-.05),
                    // (-.03,-.10) and (.03,-.10).
                    if(look!="green_neckerchief") for (int i=0;i<4;i++) k.Cube(Cream,(i%2==0?-1:1)*.03f,-.05f-i/2*.05f,.258f,.025f,.025f,.006f,-15,0,0);
                    return true;
                // The squares step down by .04 and alternate x between -.02 and .02, so they
                // zig-zag down the tie.
                case "checked_tie": k.Cube(Ink,0,-.02f,.26f,.06f,.05f,.03f,0,0,0); k.Cube(Ink,0,-.14f,.27f,.08f,.2f,.015f,-8,0,0); for (int i=0;i<4;i++) k.Cube(Cream,(i%2==0?-1:1)*.02f,-.07f-i*.04f,.282f,.035f,.035f,.004f,-8,0,0); return true;
                case "velvet_waistcoat":
                case "market_vest":
                case "blue_check_waistcoat":
                case "press_vest":
                case "ranger_vest":
                case "camera_vest":
                    // The chain falls through to camera_vest's grey for the last case. A new vest
                    // case therefore has to be added to this chain and not just to the case
                    // labels.
                    Color vest = look=="velvet_waistcoat" ? Garnet : look=="market_vest" ? new Color(.25f,.55f,.35f) : look=="blue_check_waistcoat" ? new Color(.25f,.4f,.75f) : look=="press_vest" ? new Color(.55f,.5f,.4f) : look=="ranger_vest" ? new Color(.35f,.45f,.25f) : new Color(.3f,.32f,.3f);
                    for (int side=-1;side<=1;side+=2)
                    {
                        k.Cube(vest,side*.14f,0,0,.14f,.5f,.04f,0,side*15,0);
                        // For blue_check_waistcoat, each panel gets four cream stripes at y .15,
                        // .05, -.05 and -.15.
                        if(look=="blue_check_waistcoat") for (int i=0;i<4;i++) k.Cube(Cream,side*.14f,.15f-i*.1f,.022f,.14f,.012f,.004f,0,side*15,0);
                        if(look=="velvet_waistcoat") for (int i=0;i<3;i++) k.Sphere(Coin,side*.08f,.1f-i*.1f,.03f,.025f,.025f,.01f);
                        // Each pocket colour is the vest colour darkened by 25% toward black. Two
                        // pockets per side sit at y .08 and -.08.
                        if(look=="market_vest" || look=="press_vest" || look=="ranger_vest" || look=="camera_vest") for (int i=0;i<2;i++) k.Cube(Color.Lerp(vest,Color.black,.25f),side*.14f,.08f-i*.16f,.025f,.1f,.08f,.01f,0,side*15,0);
                    }
                    // This badge sits outside the loop, so press_vest gets it on one side only, at
                    // x .15.
                    if(look=="press_vest") k.Cube(Cream,.15f,.17f,.03f,.08f,.05f,.005f,0,15,0);
                    return true;
                case "lemon_apron": Apron(k, Lemon); for (int i=0;i<5;i++) k.Cube(Cream,-.12f+i*.06f,-.05f,.048f,.025f,.42f,.004f,0,0,0); return true;
                // i%4 picks the column and i/4 picks the row. That gives x values of -.11, -.035,
                // .04 and .115 and y values of .1, 0 and -.1, which makes a 4×3 grid.
                case "red_check_apron": Apron(k, Cream); for (int i=0;i<12;i++) k.Cube(new Color(.85f,.2f,.2f),-.11f+i%4*.075f,.1f-i/4*.1f,.048f,.035f,.05f,.004f,0,0,0); return true;
                // i*5%3 is 0 exactly when i%3 is 0. So the left column (x -.08) is drawn with
                // cubes and the other two columns with flat cylinders.
                case "binary_shirt": for (int i=0;i<9;i++) { float x=-.08f+i%3*.08f, y=.1f-i/3*.08f; Material bit=palette.Get(new Color(.4f,1f,.5f),true); if(i*5%3==0) k.Cube(bit,x,y,.03f,.015f,.05f,.005f,0,0,0); else k.Cyl(bit,x,y,.03f,.04f,.003f,.055f,90,0,0); } return true;
                case "team_shirt":
                case "football_shirt":
                    k.Cube(Cream,0,.1f,.03f,.14f,.03f,.005f,0,0,0); k.Cube(Cream,.015f,0,.03f,.03f,.18f,.005f,0,0,-20); if(look=="football_shirt") for (int side=-1;side<=1;side+=2) k.Cube(Cream,side*.17f,.18f,.02f,.06f,.06f,.03f,0,0,0); return true;
                case "knight_shirt": k.Cube(Ink,0,-.08f,.03f,.14f,.03f,.005f,0,0,0); k.Cube(Ink,-.01f,0,.03f,.07f,.14f,.005f,0,0,-10); k.Cube(Ink,.03f,.08f,.03f,.12f,.06f,.005f,0,0,-20); k.Cube(Ink,-.02f,.12f,.03f,.03f,.04f,.005f,0,0,0); return true;
                // RainbowBands is indexed 0 to 5 here, so it must hold at least six colours or the
                // index throws.
                case "rights_shirt": for (int i=0;i<6;i++) { float a=i*60f*Mathf.Deg2Rad; k.Sphere(RainbowBands[i],Mathf.Sin(a)*.09f,.03f+Mathf.Cos(a)*.09f,.03f,.04f,.04f,.006f); } k.Sphere(new Color(.85f,.2f,.25f),0,.03f,.032f,.06f,.05f,.006f); return true;
                case "lock_hoodie": Hood(k, new Color(.45f,.48f,.55f)); k.Cube(Coin,0,0,.03f,.12f,.1f,.006f,0,0,0); k.Cyl(Coin,0,.07f,.03f,.08f,.004f,.08f,90,0,0); k.Sphere(Ink,0,0,.034f,.025f,.025f,.004f); return true;
                case "zebra_shirt": for (int i=0;i<5;i++) k.Cube(Ink,-.12f+i*.06f,0,.03f,.03f,.3f,.005f,0,0,0); return true;
                case "health_coat": for (int side=-1;side<=1;side+=2) k.Cube(Color.white,side*.13f,-.08f,.01f,.13f,.62f,.04f,0,side*12,0); k.Cube(new Color(.3f,.55f,.85f),.12f,.08f,.04f,.07f,.06f,.005f,0,0,0); k.Cube(new Color(.85f,.2f,.2f),-.12f,.1f,.04f,.04f,.012f,.005f,0,0,0); k.Cube(new Color(.85f,.2f,.2f),-.12f,.1f,.04f,.012f,.04f,.005f,0,0,0); return true;
                // The 2×2 grid uses x values of ±.08 and y values of .08 and -.05. Each cream
                // sphere is partly covered by a blue sphere shifted by (+.02, +.01) and placed
                // slightly further forward.
                case "moon_pyjamas": for (int i=0;i<4;i++) { float x=-.08f+i%2*.16f,y=.08f-i/2*.13f; k.Sphere(Cream,x,y,.03f,.07f,.07f,.005f); k.Sphere(new Color(.6f,.75f,.95f),x+.02f,y+.01f,.032f,.06f,.06f,.005f); } return true;
                case "five_colours_shirt": Color[] stripes={new Color(1f,.85f,.15f),new Color(.2f,.45f,.85f),new Color(.25f,.6f,.3f),new Color(.5f,.33f,.2f),new Color(.55f,.57f,.6f)}; for (int i=0;i<stripes.Length;i++) k.Cube(stripes[i],0,.12f-i*.06f,.03f,.34f,.04f,.005f,0,0,0); return true;
                // p holds seven x,y pairs that are read as p[i*2] and p[i*2+1]. Adding a star
                // means adding two values and raising the loop bound.
                case "big_dipper_hoodie": Hood(k, Navy); float[] p={-.12f,.06f,-.06f,.08f,0,.05f,.04f,.02f,.05f,-.06f,.12f,-.06f,.12f,.02f}; for (int i=0;i<7;i++) k.Sphere(palette.Get(new Color(1f,.92f,.5f),true),p[i*2],p[i*2+1],.03f,.03f,.03f,.006f); return true;
                case "council_sash": k.Cube(new Color(.2f,.4f,.8f),0,0,.035f,.1f,.6f,.01f,0,0,35); k.Sphere(Coin,.09f,-.13f,.045f,.06f,.06f,.01f); return true;
                case "reporter_braces": for (int side=-1;side<=1;side+=2) { k.Cube(new Color(.75f,.15f,.15f),side*.09f,0,.035f,.04f,.5f,.008f,0,0,0); k.Cube(new Color(.75f,.77f,.8f),side*.09f,-.22f,.04f,.05f,.03f,.008f,0,0,0); } return true;
                case "denim_dungarees": k.Cube(Denim,0,-.1f,.035f,.26f,.3f,.02f,0,0,0); k.Cube(Color.Lerp(Denim,Color.black,.2f),0,-.08f,.047f,.1f,.08f,.004f,0,0,0); for (int side=-1;side<=1;side+=2) { k.Cube(Denim,side*.1f,.12f,.03f,.04f,.2f,.01f,0,0,0); k.Sphere(Coin,side*.1f,.04f,.045f,.03f,.03f,.01f); } return true;
                case "coin_bumbag": k.Cube(Ink,0,-.24f,0,.36f,.04f,.34f,0,0,0); k.Cube(new Color(.2f,.5f,.45f),.06f,-.24f,.07f,.2f,.1f,.08f,0,0,0); k.Cyl(Coin,.06f,-.24f,.112f,.06f,.006f,.06f,90,0,0); return true;
                // For the four stars, i%2 picks the column and i/2 the row, and the right column
                // is raised by .04. This gives (-.08,.06), (.06,.10), (-.08,-.08) and (.06,-.04).
                case "star_backpack": Color pack=new Color(.2f,.25f,.55f); k.Cube(pack,0,0,-.36f,.3f,.36f,.14f,0,0,0); k.Cube(Color.Lerp(pack,Color.black,.25f),0,.17f,-.36f,.31f,.05f,.15f,0,0,0); for (int side=-1;side<=1;side+=2) k.Cube(Color.Lerp(pack,Color.black,.3f),side*.1f,.12f,-.1f,.04f,.04f,.42f,0,0,0); for (int i=0;i<4;i++) k.Cube(palette.Get(new Color(1f,.88f,.35f),true),-.08f+i%2*.14f,.06f-i/2*.14f+i%2*.04f,-.435f,.05f,.05f,.005f,0,0,45); return true;
                // Nine beads are set 40° apart on a full circle. For lemon_bracelet, i=0, 3 and 6
                // are green and the rest Lemon. light_bracelet cycles RainbowBands with a modulo.
                // For cyber_beads, every third bead is Coin and the others alternate between Sky
                // (even i) and Grass (odd i).
                case "lemon_bracelet": case "light_bracelet": case "cyber_beads": for (int i=0;i<9;i++) { float a=i*40f*Mathf.Deg2Rad; Material bead=look=="lemon_bracelet"?(i%3==0?palette.Get(new Color(.4f,.75f,.3f),false):palette.Get(Lemon,false)):look=="light_bracelet"?palette.Get(RainbowBands[i%RainbowBands.Length],true):palette.Get(i%3==0?Coin:i%2==0?Sky:Grass,false); k.Sphere(bead,Mathf.Cos(a)*.075f,-.36f,Mathf.Sin(a)*.075f,.035f,.035f,.035f); } if(look=="cyber_beads") k.Cube(Coin,.09f,-.36f,0f,.02f,.05f,.04f,0,0,0); return true;
                case "captain_armband": k.Cyl(new Color(1f,.85f,.2f),0,-.18f,0,.19f,.035f,.19f,0,0,0); k.Cube(Ink,0,-.18f,.096f,.04f,.04f,.004f,0,0,0); return true;
                case "reflective_bracelet": k.Cyl(palette.Get(new Color(.9f,.95f,.95f),true),0,-.36f,0,.17f,.025f,.17f,0,0,0); k.Cyl(HiVis,0,-.36f,0,.172f,.01f,.172f,0,0,0); return true;
                case "colour_wristbands": k.Cyl(new Color(.15f,.6f,.85f),0,-.34f,0,.18f,.04f,.18f,0,0,0); k.Cyl(new Color(1f,.55f,.1f),0,-.34f,0,.182f,.012f,.182f,0,0,0); return true;
                case "coin_socks": k.Cyl(new Color(.2f,.5f,.45f),0,.04f,0,.19f,.06f,.19f,0,0,0); for (int side=-1;side<=1;side+=2) k.Cyl(Coin,side*.096f,.05f,0,.05f,.004f,.05f,0,0,90); return true;
                // When no case matches, the bool result and any geometry come from the next method
                // in the chain.
                default: return BuildPrizeThirdRingChapter2(look, k, palette);
            }
        }
        /// <summary>
        /// Sets shirt and returns true for the looks it knows. For every other look, both shirt and
        /// the result come from BodyColoursThirdRingChapter3.
        /// </summary>
        static bool BodyColoursThirdRingChapter2(string look, out Color shirt)
        {
            switch (look)
            {
                case "market_tshirt": shirt=new Color(.3f,.65f,.35f); return true;
                case "idea_tshirt": shirt=Lemon; return true;
                case "pencil_jacket": shirt=new Color(1f,.75f,.2f); return true;
                case "circuit_raincoat": shirt=new Color(.2f,.5f,.35f); return true;
                case "shield_jacket": shirt=new Color(.2f,.3f,.55f); return true;
                // regatta_tank_top and chef_jacket both use Chalk.
                case "regatta_tank_top": shirt=Chalk; return true;
                case "regatta_sweatshirt": shirt=Navy; return true;
                case "verse_tshirt": shirt=Cream; return true;
                case "chef_jacket": shirt=Chalk; return true;
                case "moon_phases_tshirt": shirt=Night; return true;
                case "crescent_moon_pyjamas": shirt=new Color(.45f,.55f,.85f); return true;
                case "film_reel_tshirt": shirt=new Color(.85f,.25f,.25f); return true;
                case "study_hall_sweatshirt": shirt=new Color(.45f,.3f,.6f); return true;
                case "owl_pyjamas": shirt=new Color(.6f,.8f,.6f); return true;
                // The out parameter is passed straight through, so the assignment happens in the
                // next method.
                default: return BodyColoursThirdRingChapter3(look, out shirt);
            }
        }
    }
}
