/*
 * Describes, as plain classes, the contents of a ProMash recipe or brewing session file. File
 * gathers one Header, Style, Yeast, Water and Mash with arrays of Hop, Fermentable and
 * MiscIngredient entries. Each text field is a MyString built with its byte length in the file,
 * and numbers are kept as byte, int, uint, short or float fields. Nothing here reads or writes
 * bytes; the classes only hold values and give the byte length of each text field.
 */
using System;

namespace Brewing.FileLayout.Promash
{
    /// <summary>
    /// A fixed-size text field of a ProMash file.  Length is the number of bytes the field takes in the file;
    /// the text is set through index 0 once it is read.
    /// </summary>
    public class MyString
    {
        /// <summary>
        /// Set once by the constructor and exposed only through the read-only Length property, so a
        /// field's byte size cannot change after the object is built.
        /// </summary>
        private int length;
        /// <summary>
        /// Starts empty, so ToString and RemoveEscape return an empty string rather than failing
        /// when no text has been stored yet.
        /// </summary>
        private string text = String.Empty;

        public MyString(int length)
        {
            this.length = length;
        }

        public int Length
        {
            get { return length; }
        }

        /// <summary>
        /// The index argument is ignored, so any index replaces the whole text. There is no getter;
        /// the text is read back only through ToString or RemoveEscape.
        /// </summary>
        public string this[int index]
        {
            set { text = value; }
        }

        /// <summary>
        /// The text of the field: what stands before the first null, as the rest is padding or the leftovers of an older text
        /// </summary>
        public override string ToString()
        {
            // For the text "Pale\0Ale\0", IndexOf gives 4 and the result is "Pale". With no null
            // at all, IndexOf gives -1 and the whole text is returned.
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }

        /// <summary>
        /// The text of the field with its null characters removed
        /// </summary>
        public string RemoveEscape()
        {
            // Unlike ToString, this keeps text after a null. For "Pale\0Ale\0" it returns
            // "PaleAle", joining the pieces on either side of the nulls.
            return text.Replace("\0", "");
        }
    }

    /// <summary>
    /// A whole ProMash recipe (.rec) or brewing session (.brw) file
    /// </summary>
    public class File
    {
        /// <summary>
        /// No constructor creates these parts, so each stays null until it is assigned.
        /// </summary>
        public Header Header;
        public Style Style;
        public Hop[] Hops;
        public Fermentable[] Fermentables;
        public MiscIngredient[] MiscIngredients;
        public Yeast Yeast;
        public Water Water;
        public Mash Mash;
    }

    public class Header
    {
        /// <summary>
        /// Each Header starts with its own 85-byte Name instance, so a fresh Header is never left
        /// with a null text field.
        /// </summary>
        public MyString Name = new MyString(85);
        public uint HopRecords;
        public uint FermRecords;
        public uint MiscRecords;
        public float BatchSize;
        public float WortSize;
        public float Gravity;
        public float TotalIBU;
        public float Efficiency;
        public int BoilTime;
        public int Unknown1;
        public byte Type;
    }

    public class Style
    {
        /// <summary>
        /// The category and subcategory names take 55 bytes each. The five note fields after
        /// MinColor and MaxColor take 155 bytes each.
        /// </summary>
        public MyString CatName = new MyString(55);
        public MyString SubCatName = new MyString(55);
        public byte CatType;
        public float MinSG;
        public float MaxSG;
        public float MinFG;
        public float MaxFG;
        public float AlcByWeight;
        public float AlcByVolume;
        public float MinIBU;
        public float MaxIBU;
        public float MinColor;
        public float MaxColor;
        public MyString ColorNote = new MyString(155);
        public MyString MaltNote = new MyString(155);
        public MyString HopNote = new MyString(155);
        public MyString YeastNote = new MyString(155);
        public MyString Examples = new MyString(155);
        public MyString Unknown1 = new MyString(100);
        public byte CatNumber;
        /// <summary>
        /// Two bytes are set aside for the subcategory letter, next to the single-byte CatNumber.
        /// </summary>
        public MyString SubCatLetter = new MyString(2);
        public byte Unknown2;
        public byte Guidelines;
    }

    public class Hop
    {
        /// <summary>
        /// Text fields are created when the Hop is constructed, and each array entry needs its own
        /// Hop, so they do not share MyString instances.
        /// </summary>
        public MyString Name = new MyString(55);
        public float Alpha;
        public float Beta;
        public byte Noble;
        public float Cohumulone;
        public float Myrcene;
        public float Humulene;
        public float Caryophyllene;
        public byte Type;
        public byte Form;
        public float StorageFactor;
        public MyString Notes = new MyString(155);
        public MyString Origin = new MyString(55);
        public MyString BestFor = new MyString(155);
        public MyString Substitutes = new MyString(155);
        public MyString Unknown2 = new MyString(14);
        public float ActualAA;
        public byte Unknown3;
        public float Ounces;
        /// <summary>
        /// BoilTime is a short, unlike the int BoilTime in Header.
        /// </summary>
        public short BoilTime;
        public float IBUs;
    }

    public class Fermentable
    {
        public MyString Name = new MyString(55);
        public MyString Supplier = new MyString(55);
        public MyString Origin = new MyString(55);
        public byte Type;
        public byte MustMash;
        public float Potential;
        public float Color;
        public float Moisture;
        public float Max;
        public float DiastaticPower;
        public float Protein;
        public float TSN;
        public MyString UseFor = new MyString(155);
        public MyString Comments = new MyString(155);
        public float Unknown1;
        public float Unknown2;
        public float FGDry;
        public float CGDry;
        public float Amount;
        public float Unknown3;
    }

    public class MiscIngredient
    {
        public MyString Name = new MyString(55);
        public byte Type;
        public uint Time;
        public byte Location;
        public byte TimeUnits;
        public byte MeasurementUnits;
        public MyString Unknown1 = new MyString(4);
        /// <summary>
        /// Use and Comment take 255 bytes each, more than the 155-byte note fields of the other
        /// ingredient classes.
        /// </summary>
        public MyString Use = new MyString(255);
        public MyString Comment = new MyString(255);
        public float Amount;
        public MyString Unknown2 = new MyString(8);
    }

    public class Yeast
    {
        public MyString Name = new MyString(55);
        public MyString Lab = new MyString(55);
        public MyString CatNumber = new MyString(25);
        public byte Type;
        public byte Medium;
        public MyString Flavors = new MyString(155);
        public MyString Comments = new MyString(155);
        public MyString Unknown1 = new MyString(8);
        /// <summary>
        /// The attenuation bounds are unsigned integers, while Temp is a float.
        /// </summary>
        public uint AttenLow;
        public uint AttenHigh;
        public float Temp;
        public byte Flocculation;
        public MyString Unknown2 = new MyString(5);
    }

    public class Water
    {
        /// <summary>
        /// The water name takes only 27 bytes, shorter than the 55-byte names of the ingredient
        /// classes.
        /// </summary>
        public MyString Name = new MyString(27);
        public float Calcium;
        public float Magnesium;
        public float Sodium;
        public MyString Unknown1 = new MyString(4);
        public float Sulfate;
        public float Chloride;
        public float Bicarbonate;
        public float PH;
        public MyString KnownFor = new MyString(163);
    }

    public class Mash
    {
        public byte RecipeSimpleMashType;
        public MyString RecipeChunk1 = new MyString(8);
        public uint acid_rest_temp;
        public uint acid_rest_time;
        public uint protein_rest_temp;
        public uint protein_rest_time;
        public uint intermediate_rest_temp;
        public uint intermediate_rest_time;
        public uint saccharification_rest_temp;
        public uint saccharification_rest_time;
        public uint mash_out_rest_temp;
        public uint mash_out_rest_time_min;
        public uint sparge_temp;
        public uint sparge_time;
        public float mash_in_qt;
        public byte recipe_properties_03;
        /// <summary>
        /// Notes and awards take 4028 bytes each, the largest fields in these classes.
        /// </summary>
        public MyString recipe_notes = new MyString(4028);
        public MyString recipe_awards = new MyString(4028);
        public MyString recipe_chunk_02 = new MyString(255);
        public uint MashSteps;
        public uint Graintemp;
        public MyString Unknown1 = new MyString(4);
        /// <summary>
        /// Unlike the MyString fields, the steps array is not created here and is null until
        /// assigned.
        /// </summary>
        public Step[] steps;
        public MyString Unknown2 = new MyString(0);
        public MyString ScheduleName = new MyString(255);
    }

    public class Step
    {
        /// <summary>
        /// Each step name takes 255 bytes. Temperatures and times are signed ints here, while the
        /// rest fields of Mash are uints.
        /// </summary>
        public MyString Name = new MyString(255);
        public byte Type;
        public int StartTemp;
        public int StopTemp;
        public int InfuseTemp;
        public int RestTime;
        public int StepTime;
        public float InfuseRatio;
        public float InfuseAmount;
        public uint StepColor;
        public uint RestColor;
    }
}
