/*
 * Decodes a ProMash binary recipe into a File object by reading its sections strictly in file
 * order from one MyBinReader: header, style, hops, fermentables, miscellaneous ingredients, yeast,
 * water and mash. The file has no offsets or markers to seek to, so each method starts exactly
 * where the previous one stopped, and the reader's position is the only state they share. The
 * record counts read in the header size the three ingredient arrays. Each field is read through
 * the ReadValue overload chosen by the field's declared type, so the types in the layout classes
 * define how many bytes every read consumes.
 */
using System;
using Brewing.FileLayout.Promash;

namespace Brewing.Transforms.RecToXML
{
    /// <summary>
    /// Holds no fields, so one instance can read many files. Callers must either use ReadProMash or
    /// follow its order on a reader positioned at the matching section.
    /// </summary>
    class Convert
    {
        /// <summary>
        /// Example: a header with HopRecords 3, FermRecords 5 and MiscRecords 0 yields three hop
        /// records, five fermentable records and an empty misc array. The yeast record then begins
        /// right after the last fermentable.
        /// </summary>
        public File ReadProMash(MyBinReader br)
        {
            File promashFile = new File();

            // The header must be read first because the three counts used below come from it.
            promashFile.Header = ReadHeader(br);
            promashFile.Style = ReadStyle(br);
            promashFile.Hops = ReadHops(br, promashFile.Header.HopRecords);
            promashFile.Fermentables = ReadFermentables(br, promashFile.Header.FermRecords);
            promashFile.MiscIngredients = ReadMiscIngredients(br, promashFile.Header.MiscRecords);

            // Yeast and water are single records with no count in the header, and they are read
            // straight after the miscellaneous ingredients.
            promashFile.Yeast = ReadYeast(br);
            promashFile.Water = ReadWater(br);

            promashFile.Mash = ReadMash(br);

            return promashFile;
        }

        /// <summary>
        /// Parses the File header.  This section contains basic information about the recipe.
        /// It includes things like ingredient counts, final gravities, batch size
        /// </summary>
        public Header ReadHeader(MyBinReader br)
        {
            Header promashHeader = new Header();

            // ReadValue(MyString) reads as many bytes as the field's Length and decodes them as
            // ASCII, so a text field's width comes from the layout class and not from the file. At
            // the end of the stream ReadBytes returns fewer bytes instead of throwing. The decoded
            // text is stored through index 0 of the field.
            promashHeader.Name[0] = br.ReadValue(promashHeader.Name);
            // The argument only picks the overload, and its value is ignored. A uint or int field
            // reads four bytes, a float four, a short two and a byte one. Changing a field's type
            // in the layout class therefore shifts every later read, and a numeric read past the
            // end of the stream throws EndOfStreamException.
            promashHeader.HopRecords = br.ReadValue(promashHeader.HopRecords);
            promashHeader.FermRecords = br.ReadValue(promashHeader.FermRecords);
            promashHeader.MiscRecords = br.ReadValue(promashHeader.MiscRecords);
            promashHeader.BatchSize = br.ReadValue(promashHeader.BatchSize);
            promashHeader.WortSize = br.ReadValue(promashHeader.WortSize);
            promashHeader.Gravity = br.ReadValue(promashHeader.Gravity);
            promashHeader.TotalIBU = br.ReadValue(promashHeader.TotalIBU);
            promashHeader.Efficiency = br.ReadValue(promashHeader.Efficiency);
            promashHeader.BoilTime = br.ReadValue(promashHeader.BoilTime);
            promashHeader.Unknown1 = br.ReadValue(promashHeader.Unknown1);
            promashHeader.Type = br.ReadValue(promashHeader.Type);

            return promashHeader;
        }

        /// <summary>
        /// Parses the Beer Style.  While the byte is in the file, this structure is unknown.
        /// </summary>
        private Style ReadStyle(MyBinReader br)
        {
            Style promashStyle = new Style();

            promashStyle.CatName[0] = br.ReadValue(promashStyle.CatName);
            promashStyle.SubCatName[0] = br.ReadValue(promashStyle.SubCatName);
            // CatType, CatNumber, Unknown2 and Guidelines are read as one byte each, directly
            // rather than through ReadValue.
            promashStyle.CatType = br.ReadByte();

            // Ten consecutive four-byte floats, which must stay in exactly this order.
            promashStyle.MinSG = br.ReadSingle();
            promashStyle.MaxSG = br.ReadSingle();
            promashStyle.MinFG = br.ReadSingle();
            promashStyle.MaxFG = br.ReadSingle();
            promashStyle.AlcByWeight = br.ReadSingle();
            promashStyle.AlcByVolume = br.ReadSingle();
            promashStyle.MinIBU = br.ReadSingle();
            promashStyle.MaxIBU = br.ReadSingle();
            promashStyle.MinColor = br.ReadSingle();
            promashStyle.MaxColor = br.ReadSingle();

            promashStyle.ColorNote[0] = br.ReadValue(promashStyle.ColorNote);
            promashStyle.MaltNote[0] = br.ReadValue(promashStyle.MaltNote);
            promashStyle.HopNote[0] = br.ReadValue(promashStyle.HopNote);
            promashStyle.YeastNote[0] = br.ReadValue(promashStyle.YeastNote);
            promashStyle.Examples[0] = br.ReadValue(promashStyle.Examples);
            promashStyle.Unknown1[0] = br.ReadValue(promashStyle.Unknown1);
            promashStyle.CatNumber = br.ReadByte();
            promashStyle.SubCatLetter[0] = br.ReadValue(promashStyle.SubCatLetter);
            promashStyle.Unknown2 = br.ReadByte();
            promashStyle.Guidelines = br.ReadByte();

            return promashStyle;
        }

        /// <summary>
        /// Pass in the numbe of hops to read and the binary reader instance and read the recipe's hops
        /// </summary>
        public Hop[] ReadHops(MyBinReader br, uint numberOfHops)
        {
            // The array is allocated at the header's count before any record is read; a count of
            // zero gives an empty array and consumes no bytes.
            Hop[] hopArray = new Hop[numberOfHops];

            // The int counter is compared with the uint count after both are widened to long, so
            // the loop runs exactly numberOfHops times.
            for (int hopCounter = 0; hopCounter < numberOfHops; hopCounter++)
            {
                hopArray[hopCounter] = ReadHop(br);
            }

            return hopArray;
        }

        /// <summary>
        /// Read individual Hop.  This is called from the ReadHops method
        /// </summary>
        public Hop ReadHop(MyBinReader br)
        {
            // Reads one fixed-size hop record. All twenty reads must stay in this order, including
            // the Unknown fields, so that the next hop starts at the right byte.
            Hop promashHop = new Hop();

            promashHop.Name[0] = br.ReadValue(promashHop.Name);
            promashHop.Alpha = br.ReadValue(promashHop.Alpha);
            promashHop.Beta = br.ReadValue(promashHop.Beta);
            promashHop.Noble = br.ReadValue(promashHop.Noble);
            promashHop.Cohumulone = br.ReadValue(promashHop.Cohumulone);
            promashHop.Myrcene = br.ReadValue(promashHop.Myrcene);
            promashHop.Humulene = br.ReadValue(promashHop.Humulene);
            promashHop.Caryophyllene = br.ReadValue(promashHop.Caryophyllene);
            promashHop.Type = br.ReadValue(promashHop.Type);
            promashHop.Form = br.ReadValue(promashHop.Form);
            promashHop.StorageFactor = br.ReadValue(promashHop.StorageFactor);
            promashHop.Notes[0] = br.ReadValue(promashHop.Notes);
            promashHop.Origin[0] = br.ReadValue(promashHop.Origin);
            promashHop.BestFor[0] = br.ReadValue(promashHop.BestFor);
            promashHop.Substitutes[0] = br.ReadValue(promashHop.Substitutes);
            promashHop.Unknown2[0] = br.ReadValue(promashHop.Unknown2);
            promashHop.ActualAA = br.ReadValue(promashHop.ActualAA);
            promashHop.Unknown3 = br.ReadValue(promashHop.Unknown3);
            promashHop.Ounces = br.ReadValue(promashHop.Ounces);
            promashHop.BoilTime = br.ReadValue(promashHop.BoilTime);
            promashHop.IBUs = br.ReadValue(promashHop.IBUs);

            return promashHop;
        }

        /// <summary>
        /// Overload to read fermentable data
        /// </summary>
        public Fermentable[] ReadFermentables(MyBinReader br, uint numberOfFermentables)
        {
            // Follows the same pattern as ReadHops, sized by the header's FermRecords.
            Fermentable[] fermentableArray = new Fermentable[numberOfFermentables];
            
            for (int fermentableCounter = 0; fermentableCounter < numberOfFermentables; fermentableCounter++)
            {
                fermentableArray[fermentableCounter] = ReadFermentable(br);
            }

            return fermentableArray;
        }

        /// <summary>
        /// Reading of individual fermentables
        /// </summary>
        public Fermentable ReadFermentable(MyBinReader br)
        {
            // The Unknown fields are read so that Amount and the next record start at the right
            // byte, even though their meaning isn't used here.
            Fermentable promashFermentable = new Fermentable();

            promashFermentable.Name[0] = br.ReadValue(promashFermentable.Name);
            promashFermentable.Supplier[0] = br.ReadValue(promashFermentable.Supplier);
            promashFermentable.Origin[0] = br.ReadValue(promashFermentable.Origin);
            promashFermentable.Type = br.ReadValue(promashFermentable.Type);
            promashFermentable.MustMash = br.ReadValue(promashFermentable.MustMash);
            promashFermentable.Potential = br.ReadValue(promashFermentable.Potential);
            promashFermentable.Color = br.ReadValue(promashFermentable.Color);
            promashFermentable.Moisture = br.ReadValue(promashFermentable.Moisture);
            promashFermentable.Max = br.ReadValue(promashFermentable.Max);
            promashFermentable.DiastaticPower = br.ReadValue(promashFermentable.DiastaticPower);
            promashFermentable.Protein = br.ReadValue(promashFermentable.Protein);
            promashFermentable.TSN = br.ReadValue(promashFermentable.TSN);
            promashFermentable.UseFor[0] = br.ReadValue(promashFermentable.UseFor);
            promashFermentable.Comments[0] = br.ReadValue(promashFermentable.Comments);
            promashFermentable.Unknown1 = br.ReadValue(promashFermentable.Unknown1);
            promashFermentable.Unknown2 = br.ReadValue(promashFermentable.Unknown2);
            promashFermentable.FGDry = br.ReadValue(promashFermentable.FGDry);
            promashFermentable.CGDry = br.ReadValue(promashFermentable.CGDry);
            promashFermentable.Amount = br.ReadValue(promashFermentable.Amount);
            promashFermentable.Unknown3 = br.ReadValue(promashFermentable.Unknown3);

            return promashFermentable;
        }

        /// <summary>
        /// Overload to read multiple miscellaneous ingredients
        /// </summary>
        public MiscIngredient[] ReadMiscIngredients(MyBinReader br, uint numberOfMiscIngredients)
        {
            // Sized by MiscRecords; a count of zero leaves the reader at the start of the yeast
            // record.
            MiscIngredient[] miscIngredientArray = new MiscIngredient[numberOfMiscIngredients];

            for (int miscIngredientCounter = 0; miscIngredientCounter < numberOfMiscIngredients; miscIngredientCounter++)
            {
                miscIngredientArray[miscIngredientCounter] = ReadMiscIngredient(br);
            }

            return miscIngredientArray;
        }

        /// <summary>
        /// Reading of individual miscellaneous ingredients
        /// </summary>
        public MiscIngredient ReadMiscIngredient(MyBinReader br)
        {
            // Eleven reads in fixed order. Unknown1 and Unknown2 go through index 0 like the other
            // text fields, so each consumes its full Length.
            MiscIngredient promashMiscIngredient = new MiscIngredient();

            promashMiscIngredient.Name[0] = br.ReadValue(promashMiscIngredient.Name);
            promashMiscIngredient.Type = br.ReadValue(promashMiscIngredient.Type);
            promashMiscIngredient.Time = br.ReadValue(promashMiscIngredient.Time);
            promashMiscIngredient.Location = br.ReadValue(promashMiscIngredient.Location);
            promashMiscIngredient.TimeUnits = br.ReadValue(promashMiscIngredient.TimeUnits);
            promashMiscIngredient.MeasurementUnits = br.ReadValue(promashMiscIngredient.MeasurementUnits);
            promashMiscIngredient.Unknown1[0] = br.ReadValue(promashMiscIngredient.Unknown1);
            promashMiscIngredient.Use[0] = br.ReadValue(promashMiscIngredient.Use);
            promashMiscIngredient.Comment[0] = br.ReadValue(promashMiscIngredient.Comment);
            promashMiscIngredient.Amount = br.ReadValue(promashMiscIngredient.Amount);
            promashMiscIngredient.Unknown2[0] = br.ReadValue(promashMiscIngredient.Unknown2);

            return promashMiscIngredient;
        }

        /// <summary>
        /// Reading of the yeast for the recipe.  Only 1 yeast entry is allowed
        /// </summary>
        private Yeast ReadYeast(MyBinReader br)
        {
            // Exactly one record is always consumed here because the header holds no yeast count.
            Yeast promashYeast = new Yeast();

            promashYeast.Name[0] = br.ReadValue(promashYeast.Name);
            promashYeast.Lab[0] = br.ReadValue(promashYeast.Lab);
            promashYeast.CatNumber[0] = br.ReadValue(promashYeast.CatNumber);
            promashYeast.Type = br.ReadValue(promashYeast.Type);
            promashYeast.Medium = br.ReadValue(promashYeast.Medium);
            promashYeast.Flavors[0] = br.ReadValue(promashYeast.Flavors);
            promashYeast.Comments[0] = br.ReadValue(promashYeast.Comments);
            promashYeast.Unknown1[0] = br.ReadValue(promashYeast.Unknown1);
            promashYeast.AttenLow = br.ReadValue(promashYeast.AttenLow);
            promashYeast.AttenHigh = br.ReadValue(promashYeast.AttenHigh);
            promashYeast.Temp = br.ReadValue(promashYeast.Temp);
            promashYeast.Flocculation = br.ReadValue(promashYeast.Flocculation);
            promashYeast.Unknown2[0] = br.ReadValue(promashYeast.Unknown2);

            return promashYeast;
        }

        /// <summary>
        /// Reading of water records.  Only 1 water record may be used per recipe
        /// </summary>
        private Water ReadWater(MyBinReader br)
        {
            // Unknown1 sits between Sodium and Sulfate and must still be read to reach Sulfate.
            Water promashWater = new Water();

            promashWater.Name[0] = br.ReadValue(promashWater.Name);
            promashWater.Calcium = br.ReadValue(promashWater.Calcium);
            promashWater.Magnesium = br.ReadValue(promashWater.Magnesium);
            promashWater.Sodium = br.ReadValue(promashWater.Sodium);
            promashWater.Unknown1[0] = br.ReadValue(promashWater.Unknown1);
            promashWater.Sulfate = br.ReadValue(promashWater.Sulfate);
            promashWater.Chloride = br.ReadValue(promashWater.Chloride);
            promashWater.Bicarbonate = br.ReadValue(promashWater.Bicarbonate);
            promashWater.PH = br.ReadValue(promashWater.PH);
            promashWater.KnownFor[0] = br.ReadValue(promashWater.KnownFor);

            return promashWater;
        }

        /// <summary>
        /// Reading of the Mash Schedule
        /// </summary>
        private Mash ReadMash(MyBinReader br)
        {
            // The last section. Its reads must keep this order because the step table lies between
            // Unknown1 and Unknown2.
            Mash promashMash = new Mash();

            promashMash.RecipeSimpleMashType = br.ReadValue(promashMash.RecipeSimpleMashType);
            promashMash.RecipeChunk1[0] = br.ReadValue(promashMash.RecipeChunk1);
            promashMash.acid_rest_temp = br.ReadValue(promashMash.acid_rest_temp);
            promashMash.acid_rest_time = br.ReadValue(promashMash.acid_rest_time);
            promashMash.protein_rest_temp = br.ReadValue(promashMash.protein_rest_temp);
            promashMash.protein_rest_time = br.ReadValue(promashMash.protein_rest_time);
            promashMash.intermediate_rest_temp = br.ReadValue(promashMash.intermediate_rest_temp);
            promashMash.intermediate_rest_time = br.ReadValue(promashMash.intermediate_rest_time);
            promashMash.saccharification_rest_temp = br.ReadValue(promashMash.saccharification_rest_temp);
            promashMash.saccharification_rest_time = br.ReadValue(promashMash.saccharification_rest_time);
            promashMash.mash_out_rest_temp = br.ReadValue(promashMash.mash_out_rest_temp);
            promashMash.mash_out_rest_time_min = br.ReadValue(promashMash.mash_out_rest_time_min);
            promashMash.sparge_temp = br.ReadValue(promashMash.sparge_temp);
            promashMash.sparge_time = br.ReadValue(promashMash.sparge_time);
            promashMash.mash_in_qt = br.ReadValue(promashMash.mash_in_qt);
            promashMash.recipe_properties_03 = br.ReadValue(promashMash.recipe_properties_03);
            promashMash.recipe_notes[0] = br.ReadValue(promashMash.recipe_notes);
            promashMash.recipe_awards[0] = br.ReadValue(promashMash.recipe_awards);
            promashMash.recipe_chunk_02[0] = br.ReadValue(promashMash.recipe_chunk_02);
            // MashSteps is stored as read but doesn't limit ReadSteps, which always consumes fifty
            // step records.
            promashMash.MashSteps = br.ReadValue(promashMash.MashSteps);
            promashMash.Graintemp = br.ReadValue(promashMash.Graintemp);
            promashMash.Unknown1[0] = br.ReadValue(promashMash.Unknown1);
            // The steps are embedded here, so Unknown2 and ScheduleName are reached only after all
            // fifty step records have been read.
            promashMash.steps = ReadSteps(br);
            promashMash.Unknown2[0] = br.ReadValue(promashMash.Unknown2);
            promashMash.ScheduleName[0] = br.ReadValue(promashMash.ScheduleName);

            return promashMash;
        }

        /// <summary>
        /// Read the Steps in the Mash Schedule.  This method is called internally from the ReadMash method
        /// </summary>
        private Step[] ReadSteps(MyBinReader br)
        {
            Step promashStep;
            // Fifty slots are always read, however many steps the recipe uses. Every returned
            // array therefore has length 50, and unused slots hold whatever values the file stores
            // there.
            Step[] promashMashSteps = new Step[50];

            for (int i = 0; i < promashMashSteps.Length; i++)
            {
                // A new Step is created per slot so that each array element is a separate object.
                promashStep = new Step();

                promashStep.Name[0] = br.ReadValue(promashStep.Name);
                promashStep.Type = br.ReadValue(promashStep.Type);
                promashStep.StartTemp = br.ReadValue(promashStep.StartTemp);
                promashStep.StopTemp = br.ReadValue(promashStep.StopTemp);
                promashStep.InfuseTemp = br.ReadValue(promashStep.InfuseTemp);
                promashStep.RestTime = br.ReadValue(promashStep.RestTime);
                promashStep.StepTime = br.ReadValue(promashStep.StepTime);
                promashStep.InfuseRatio = br.ReadValue(promashStep.InfuseRatio);
                promashStep.InfuseAmount = br.ReadValue(promashStep.InfuseAmount);
                promashStep.StepColor = br.ReadValue(promashStep.StepColor);
                promashStep.RestColor = br.ReadValue(promashStep.RestColor);

                promashMashSteps[i] = promashStep;
            }

            return promashMashSteps;
        }
    }
}
