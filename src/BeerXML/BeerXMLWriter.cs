/*
 * Converts an in-memory proMash recipe into a BeerXML-style XML file. WriteBeerXMLFile opens one
 * MyXmlTextWriter on the output path, writes the RECIPES/RECIPE wrapper and the header fields,
 * then calls the section writers in a fixed order (style, hops, fermentables, misc, yeast, water,
 * mash) before the closing notes and gravity. Every section writer receives that same writer and
 * opens and closes its own elements, so the RECIPE element stays balanced only if each one
 * finishes without throwing. The LookUp helpers turn proMash numeric codes into BeerXML words,
 * falling back to a default for most unknown codes. The conversion helpers change units.
 * MyXmlTextWriter makes every element get an explicit end tag and formats numbers with the
 * invariant culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using Brewing.FileLayout.Promash;
using File = Brewing.FileLayout.Promash.File;

namespace Brewing.Transforms
{
    /// <summary>
    /// Holds no fields, so all state lives in the recipe object and the writer passed into each
    /// method, and one instance can be reused for any number of files.
    /// </summary>
    class BeerXMLWriter
    {
        /// <summary>
        /// Writes a single STYLE element, so it must be called while RECIPE is open. Numeric range
        /// fields go through whichever WriteElementStringFullEnd overload matches their type, which
        /// decides how many decimals appear. STYLE_GUIDE, TYPE and NOTES come from the lookup and
        /// formatting helpers further down.
        /// </summary>
        public void WriteStyle(File proMashRecipe, MyXmlTextWriter xWriter)
        {
            xWriter.WriteStartElement("STYLE");
            xWriter.WriteElementStringFullEnd("NAME", proMashRecipe.Style.SubCatName.ToString());
            xWriter.WriteElementStringFullEnd("CATEGORY", proMashRecipe.Style.CatName.ToString());
            xWriter.WriteElementStringFullEnd("VERSION", "1");
            xWriter.WriteElementStringFullEnd("CATEGORY_NUMBER", proMashRecipe.Style.CatNumber);
            xWriter.WriteElementStringFullEnd("STYLE_LETTER", proMashRecipe.Style.SubCatLetter.RemoveEscape());
            xWriter.WriteElementStringFullEnd("STYLE_GUIDE", LookUpStyleGuidelines(proMashRecipe.Style));
            xWriter.WriteElementStringFullEnd("TYPE", LookUpStyleCategory(proMashRecipe.Style));
            xWriter.WriteElementStringFullEnd("OG_MIN", proMashRecipe.Style.MinSG);
            xWriter.WriteElementStringFullEnd("OG_MAX", proMashRecipe.Style.MaxSG);
            xWriter.WriteElementStringFullEnd("FG_MIN", proMashRecipe.Style.MinFG);
            xWriter.WriteElementStringFullEnd("FG_MAX", proMashRecipe.Style.MaxFG);
            xWriter.WriteElementStringFullEnd("IBU_MIN", proMashRecipe.Style.MinIBU);
            xWriter.WriteElementStringFullEnd("IBU_MAX", proMashRecipe.Style.MaxIBU);
            xWriter.WriteElementStringFullEnd("COLOR_MIN", proMashRecipe.Style.MinColor);
            xWriter.WriteElementStringFullEnd("COLOR_MAX", proMashRecipe.Style.MaxColor);
            xWriter.WriteElementStringFullEnd("NOTES", FormatStyleNoteString(proMashRecipe.Style));
            xWriter.WriteElementStringFullEnd("EXAMPLES", proMashRecipe.Style.Examples.ToString());
            xWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one HOP child per entry of the Hops array, in array order. An empty array still
        /// produces the HOPS element with no children.
        /// </summary>
        public void WriteHops(File proMashRecipe, MyXmlTextWriter xWriter)
        {
            xWriter.WriteStartElement("HOPS");
            for (int i = 0; i < proMashRecipe.Hops.Length; i++)
            {
                xWriter.WriteStartElement("HOP");
                xWriter.WriteElementStringFullEnd("NAME", proMashRecipe.Hops[i].Name.ToString());
                xWriter.WriteElementStringFullEnd("VERSION", "1");
                xWriter.WriteElementStringFullEnd("ALPHA", proMashRecipe.Hops[i].ActualAA);
                // Hop weights are stored in ounces and written in kilograms. For example, 1.5 oz
                // becomes 0.0425 through ConvertOZToKg and the four-decimal double overload.
                xWriter.WriteElementStringFullEnd("AMOUNT", ConvertOZToKg(proMashRecipe.Hops[i].Ounces));
                // USE is derived from the hop time measured against the recipe's total boil time.
                // With a 60-minute boil, a hop time of 61 gives "First Wort", 90 gives "Mash", 0
                // gives "Aroma", a negative time gives "Dry Hop" and 15 gives "Boil".
                xWriter.WriteElementStringFullEnd("USE", LookUpHopsUse(proMashRecipe.Header.BoilTime, proMashRecipe.Hops[i].BoilTime));
                xWriter.WriteElementStringFullEnd("TIME", proMashRecipe.Hops[i].BoilTime);
                xWriter.WriteElementStringFullEnd("NOTES", proMashRecipe.Hops[i].Notes.ToString());
                xWriter.WriteElementStringFullEnd("TYPE", LookUpHopType(proMashRecipe.Hops[i]));
                xWriter.WriteElementStringFullEnd("FORM", LookUpHopForm(proMashRecipe.Hops[i]));
                xWriter.WriteElementStringFullEnd("BETA", proMashRecipe.Hops[i].Beta);
                xWriter.WriteElementStringFullEnd("HSI", proMashRecipe.Hops[i].StorageFactor);
                xWriter.WriteElementStringFullEnd("ORIGIN", proMashRecipe.Hops[i].Origin.ToString());
                xWriter.WriteElementStringFullEnd("SUBSTITUTES", proMashRecipe.Hops[i].Substitutes.ToString());
                xWriter.WriteElementStringFullEnd("HUMULENE", proMashRecipe.Hops[i].Humulene);
                xWriter.WriteElementStringFullEnd("CARYOPHYLLENE", proMashRecipe.Hops[i].Caryophyllene);
                xWriter.WriteElementStringFullEnd("COHUMULONE", proMashRecipe.Hops[i].Cohumulone);
                xWriter.WriteElementStringFullEnd("MYRCENE", proMashRecipe.Hops[i].Myrcene);
                xWriter.WriteEndElement();
            }
            xWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one FERMENTABLE child per entry of the Fermentables array. Amounts are stored in
        /// pounds and converted to kilograms, and RECOMMENDED_MASH is derived from the type as well
        /// as the must-mash flag.
        /// </summary>
        public void WriteFermentables(File proMashRecipe, MyXmlTextWriter xWriter)
        {
            xWriter.WriteStartElement("FERMENTABLES");
            for (int i = 0; i < proMashRecipe.Fermentables.Length; i++)
            {
                xWriter.WriteStartElement("FERMENTABLE");
                xWriter.WriteElementStringFullEnd("NAME", proMashRecipe.Fermentables[i].Name.ToString());
                xWriter.WriteElementStringFullEnd("VERSION", "1");
                xWriter.WriteElementStringFullEnd("TYPE", LookUpFermentableType(proMashRecipe.Fermentables[i]));
                xWriter.WriteElementStringFullEnd("AMOUNT", convertLBToKG(proMashRecipe.Fermentables[i].Amount));
                xWriter.WriteElementStringFullEnd("COLOR", proMashRecipe.Fermentables[i].Color);
                xWriter.WriteElementStringFullEnd("ORIGIN", proMashRecipe.Fermentables[i].Origin.ToString());
                xWriter.WriteElementStringFullEnd("SUPPLIER", proMashRecipe.Fermentables[i].Supplier.ToString());
                xWriter.WriteElementStringFullEnd("NOTES", proMashRecipe.Fermentables[i].Comments.ToString());
                xWriter.WriteElementStringFullEnd("MOISTURE", proMashRecipe.Fermentables[i].Moisture);
                xWriter.WriteElementStringFullEnd("DIASTATIC_POWER", proMashRecipe.Fermentables[i].DiastaticPower);
                xWriter.WriteElementStringFullEnd("PROTEIN", proMashRecipe.Fermentables[i].Protein);
                xWriter.WriteElementStringFullEnd("MAX_IN_BATCH", proMashRecipe.Fermentables[i].Max);
                xWriter.WriteElementStringFullEnd("RECOMMENDED_MASH", LookUpFermentableMustMash(proMashRecipe.Fermentables[i]));
                xWriter.WriteEndElement();
            }
            xWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one MISC child per entry of MiscIngredients. AMOUNT is copied as stored, with no
        /// unit conversion, unlike the hop and fermentable amounts.
        /// </summary>
        public void WriteMisc(File proMashRecipe, MyXmlTextWriter xWriter)
        {
            xWriter.WriteStartElement("MISCS");
            for (int i = 0; i < proMashRecipe.MiscIngredients.Length; i++)
            {
                xWriter.WriteStartElement("MISC");
                xWriter.WriteElementStringFullEnd("NAME", proMashRecipe.MiscIngredients[i].Name.ToString());
                xWriter.WriteElementStringFullEnd("VERSION", "1");
                xWriter.WriteElementStringFullEnd("TYPE", LookUpMiscType(proMashRecipe.MiscIngredients[i]));
                xWriter.WriteElementStringFullEnd("USE", LookUpMiscLocation(proMashRecipe.MiscIngredients[i]));
                xWriter.WriteElementStringFullEnd("AMOUNT", proMashRecipe.MiscIngredients[i].Amount);
                // Only unit codes below 3 produce AMOUNT_IS_WEIGHT. For any other code the element
                // is left out entirely rather than written as false.
                if(proMashRecipe.MiscIngredients[i].MeasurementUnits < 3 )
                {
                    xWriter.WriteElementStringFullEnd("AMOUNT_IS_WEIGHT", "TRUE");        
                }
                xWriter.WriteElementStringFullEnd("USE_FOR", proMashRecipe.MiscIngredients[i].Use.ToString());
                xWriter.WriteElementStringFullEnd("NOTES", proMashRecipe.MiscIngredients[i].Comment.ToString());
                xWriter.WriteEndElement();
            }
            xWriter.WriteEndElement();
        }

        /// <summary>
        /// The recipe carries one yeast, so YEASTS always gets exactly one YEAST child, with AMOUNT
        /// fixed at "1.0".
        /// </summary>
        public void WriteYeast(File proMashRecipe, MyXmlTextWriter xWriter)
        {
            xWriter.WriteStartElement("YEASTS");
            xWriter.WriteStartElement("YEAST");
            xWriter.WriteElementStringFullEnd("NAME", proMashRecipe.Yeast.Name.ToString());
            xWriter.WriteElementStringFullEnd("VERSION", "1");
            xWriter.WriteElementStringFullEnd("TYPE", LookUpYeastType(proMashRecipe.Yeast));
            xWriter.WriteElementStringFullEnd("FORM", LookUpYeastMedium(proMashRecipe.Yeast));
            xWriter.WriteElementStringFullEnd("AMOUNT", "1.0");
            xWriter.WriteElementStringFullEnd("LABORATORY", proMashRecipe.Yeast.Lab.ToString());
            xWriter.WriteElementStringFullEnd("PRODUCT_ID", proMashRecipe.Yeast.CatNumber.ToString());
            // The single stored temperature is written as both MIN_TEMP and MAX_TEMP, so the
            // output range always has zero width.
            xWriter.WriteElementStringFullEnd("MIN_TEMP", proMashRecipe.Yeast.Temp);
            xWriter.WriteElementStringFullEnd("MAX_TEMP", proMashRecipe.Yeast.Temp);
            xWriter.WriteElementStringFullEnd("FLOCCULATION", LookUpYeastFlocculation(proMashRecipe.Yeast));
            // Writes the midpoint of the high and low attenuation. If both fields are integers,
            // the division truncates, so 73 and 76 give 74 and are written as "74.00" by the int
            // overload.
            xWriter.WriteElementStringFullEnd("ATTENUATION", (proMashRecipe.Yeast.AttenHigh + proMashRecipe.Yeast.AttenLow) / 2);
            xWriter.WriteElementStringFullEnd("NOTES", proMashRecipe.Yeast.Comments.ToString());
            xWriter.WriteEndElement();
            xWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the one water profile as a single WATER inside WATERS. AMOUNT is fixed at "0.0"
        /// and the ion values are copied unconverted.
        /// </summary>
        public void WriteWater(File proMashRecipe, MyXmlTextWriter xWriter)
        {
            xWriter.WriteStartElement("WATERS");
            xWriter.WriteStartElement("WATER");
            xWriter.WriteElementStringFullEnd("NAME", proMashRecipe.Water.Name.ToString());
            xWriter.WriteElementStringFullEnd("VERSION", "1");
            xWriter.WriteElementStringFullEnd("AMOUNT", "0.0");
            xWriter.WriteElementStringFullEnd("CALCIUM", proMashRecipe.Water.Calcium);
            xWriter.WriteElementStringFullEnd("BICARBONATE", proMashRecipe.Water.Bicarbonate);
            xWriter.WriteElementStringFullEnd("SULFATE", proMashRecipe.Water.Sulfate);
            xWriter.WriteElementStringFullEnd("CHLORIDE", proMashRecipe.Water.Chloride);
            xWriter.WriteElementStringFullEnd("SODIUM", proMashRecipe.Water.Sodium);
            xWriter.WriteElementStringFullEnd("MAGNESIUM", proMashRecipe.Water.Magnesium);
            xWriter.WriteElementStringFullEnd("PH", proMashRecipe.Water.PH);
            xWriter.WriteElementStringFullEnd("NOTES", proMashRecipe.Water.KnownFor.ToString());
            xWriter.WriteEndElement();
            xWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes MASH with one of three step layouts. An explicit step list is used when steps
        /// exist and the simple mash type is 3. Otherwise, non-extract recipes with no steps get
        /// steps built from the fixed rest fields. Everything else gets an empty MASH_STEPS. All
        /// temperatures pass through HandleOutOfRangeTemperatures, so values above 100 are treated
        /// as Fahrenheit.
        /// </summary>
        public void WriteMash(File proMashRecipe, MyXmlTextWriter xWriter)
        {
            xWriter.WriteStartElement("MASH");
            xWriter.WriteElementStringFullEnd("NAME", proMashRecipe.Mash.ScheduleName.ToString());
            xWriter.WriteElementStringFullEnd("VERSION", "1");
            xWriter.WriteElementStringFullEnd("GRAIN_TEMP", HandleOutOfRangeTemperatures(proMashRecipe.Mash.Graintemp));


            // Reads steps[0] up to steps[MashSteps - 1], so the steps array must hold at least
            // MashSteps entries or indexing throws partway through the element.
            if (proMashRecipe.Mash.MashSteps > 0 && proMashRecipe.Mash.RecipeSimpleMashType == 3)
            {
                xWriter.WriteStartElement("MASH_STEPS");
                for (int i = 0; i < proMashRecipe.Mash.MashSteps; i++)
                {
                    xWriter.WriteStartElement("MASH_STEP");
                    xWriter.WriteElementStringFullEnd("NAME", proMashRecipe.Mash.steps[i].Name.ToString());
                    xWriter.WriteElementStringFullEnd("VERSION", "1");
                    xWriter.WriteElementStringFullEnd("TYPE", LookUpMashStepType(proMashRecipe.Mash.steps[i]));
                    xWriter.WriteElementStringFullEnd("INFUSE_AMOUNT", proMashRecipe.Mash.steps[i].InfuseAmount);
                    // For a decoction step (type 2, per LookUpMashStepType), the stored ratio
                    // field is written as DECOCTION_AMT instead of WATER_GRAIN_RATIO. Exactly one
                    // of the two appears per step.
                    if (proMashRecipe.Mash.steps[i].Type == 2)
                    {
                        xWriter.WriteElementStringFullEnd("DECOCTION_AMT", proMashRecipe.Mash.steps[i].InfuseRatio);
                    }
                    else
                    {
                        xWriter.WriteElementStringFullEnd("WATER_GRAIN_RATIO", proMashRecipe.Mash.steps[i].InfuseRatio);
                    }
                    xWriter.WriteElementStringFullEnd("INFUSE_TEMP", HandleOutOfRangeTemperatures(proMashRecipe.Mash.steps[i].InfuseTemp));
                    xWriter.WriteElementStringFullEnd("STEP_TEMP", HandleOutOfRangeTemperatures(proMashRecipe.Mash.steps[i].StartTemp));
                    xWriter.WriteElementStringFullEnd("STEP_TIME", proMashRecipe.Mash.steps[i].RestTime);
                    xWriter.WriteElementStringFullEnd("RAMP_TIME", proMashRecipe.Mash.steps[i].StepTime);
                    xWriter.WriteElementStringFullEnd("END_TEMP", HandleOutOfRangeTemperatures(proMashRecipe.Mash.steps[i].StopTemp));
                    xWriter.WriteEndElement();
                }
                xWriter.WriteEndElement();
            }
            else if (proMashRecipe.Mash.MashSteps == 0 && proMashRecipe.Header.Type != 2)
            {
                // Reached when there is no explicit step list and the header type is not 2
                // (Extract in LookUpHeaderType). Each rest whose temperature is non-zero becomes a
                // step, always in the fixed order acid, protein, intermediate, saccharification,
                // mash out, sparge.
                xWriter.WriteStartElement("MASH_STEPS");

                // Records whether any rest was written, so that an all-zero rest set still yields
                // one placeholder step below.
                bool hasRests = false;

                // main mash rests
                if (proMashRecipe.Mash.acid_rest_temp != 0)
                {
                    hasRests = true;
                    xWriter.WriteStartElement("MASH_STEP");

                    xWriter.WriteElementStringFullEnd("NAME", "Acid Rest");
                    xWriter.WriteElementStringFullEnd("VERSION", "1");
                    xWriter.WriteElementStringFullEnd("TYPE", "Infusion");
                    xWriter.WriteElementStringFullEnd("STEP_TEMP", HandleOutOfRangeTemperatures(proMashRecipe.Mash.acid_rest_temp));
                    xWriter.WriteElementStringFullEnd("STEP_TIME", proMashRecipe.Mash.acid_rest_time);
                    xWriter.WriteEndElement();
                }
                if (proMashRecipe.Mash.protein_rest_temp != 0)
                {
                    hasRests = true;
                    xWriter.WriteStartElement("MASH_STEP");

                    xWriter.WriteElementStringFullEnd("NAME", "Protien Rest");
                    xWriter.WriteElementStringFullEnd("VERSION", "1");
                    xWriter.WriteElementStringFullEnd("TYPE", "Infusion");
                    xWriter.WriteElementStringFullEnd("STEP_TEMP", HandleOutOfRangeTemperatures(proMashRecipe.Mash.protein_rest_temp));
                    xWriter.WriteElementStringFullEnd("STEP_TIME", proMashRecipe.Mash.protein_rest_time);
                    xWriter.WriteEndElement();
                }
                if (proMashRecipe.Mash.intermediate_rest_temp != 0)
                {
                    hasRests = true;
                    xWriter.WriteStartElement("MASH_STEP");

                    xWriter.WriteElementStringFullEnd("NAME", "Intermediate Rest");
                    xWriter.WriteElementStringFullEnd("VERSION", "1");
                    xWriter.WriteElementStringFullEnd("TYPE", "Infusion");

                    xWriter.WriteElementStringFullEnd("STEP_TEMP", HandleOutOfRangeTemperatures(proMashRecipe.Mash.intermediate_rest_temp));
                    xWriter.WriteElementStringFullEnd("STEP_TIME", proMashRecipe.Mash.intermediate_rest_time);
                    xWriter.WriteEndElement();

                }
                if (proMashRecipe.Mash.saccharification_rest_temp != 0)
                {
                    hasRests = true;
                    xWriter.WriteStartElement("MASH_STEP");
                    xWriter.WriteElementStringFullEnd("NAME", "Saccharification Rest");
                    xWriter.WriteElementStringFullEnd("VERSION", "1");
                    xWriter.WriteElementStringFullEnd("TYPE", "Infusion");

                    xWriter.WriteElementStringFullEnd("STEP_TEMP", HandleOutOfRangeTemperatures(proMashRecipe.Mash.saccharification_rest_temp));
                    xWriter.WriteElementStringFullEnd("STEP_TIME", proMashRecipe.Mash.saccharification_rest_time);
                    // Only the saccharification rest carries INFUSE_AMOUNT, taken from the mash-in
                    // quantity. The other synthesized rests have no infusion amount.
                    xWriter.WriteElementStringFullEnd("INFUSE_AMOUNT", proMashRecipe.Mash.mash_in_qt);
                    xWriter.WriteEndElement();

                }
                if (proMashRecipe.Mash.mash_out_rest_temp != 0)
                {
                    hasRests = true;
                    xWriter.WriteStartElement("MASH_STEP");
                    xWriter.WriteElementStringFullEnd("NAME", "Mash Out");
                    xWriter.WriteElementStringFullEnd("VERSION", "1");
                    xWriter.WriteElementStringFullEnd("TYPE", "Infusion");
                    xWriter.WriteElementStringFullEnd("STEP_TEMP", HandleOutOfRangeTemperatures(proMashRecipe.Mash.mash_out_rest_temp));
                    xWriter.WriteElementStringFullEnd("STEP_TIME", proMashRecipe.Mash.mash_out_rest_time_min);
                    xWriter.WriteEndElement();

                }
                if (proMashRecipe.Mash.sparge_temp != 0)
                {
                    hasRests = true;
                    xWriter.WriteStartElement("MASH_STEP");
                    xWriter.WriteElementStringFullEnd("NAME", "Sparge");
                    xWriter.WriteElementStringFullEnd("VERSION", "1");
                    xWriter.WriteElementStringFullEnd("TYPE", "Infusion");
                    xWriter.WriteElementStringFullEnd("STEP_TEMP", HandleOutOfRangeTemperatures(proMashRecipe.Mash.sparge_temp));
                    xWriter.WriteElementStringFullEnd("STEP_TIME", proMashRecipe.Mash.sparge_time);
                    xWriter.WriteEndElement();

                }

                // When every rest temperature is zero, a single "Mash In" step with temperature 0
                // and time 0 is written. These go through the int overload and appear as "0.00".
                if (!hasRests)
                {
                    hasRests = true;
                    xWriter.WriteStartElement("MASH_STEP");
                    xWriter.WriteElementStringFullEnd("NAME", "Mash In");
                    xWriter.WriteElementStringFullEnd("VERSION", "1");
                    xWriter.WriteElementStringFullEnd("TYPE", "Infusion");
                    xWriter.WriteElementStringFullEnd("STEP_TEMP", 0);
                    xWriter.WriteElementStringFullEnd("STEP_TIME", 0);
                    xWriter.WriteEndElement();

                }

                xWriter.WriteEndElement();
            }
            else
            {
                // Covers extract recipes with no steps and recipes whose step count is positive
                // but whose simple mash type is not 3. The string overload writes an empty
                // MASH_STEPS with an explicit end tag.
                xWriter.WriteElementStringFullEnd("MASH_STEPS", "");
            }

            xWriter.WriteEndElement();
        }

        /// <summary>
        /// Builds the whole document in one pass. Elements must be written in this order because
        /// XmlTextWriter streams output and cannot reorder or revisit earlier elements.
        /// </summary>
        public void WriteBeerXMLFile(File proMashRecipe, string outputFileNamePath)
        {

            // Creates the output file at the given path with UTF-8 encoding. The writer is closed
            // only by the final Close call, so an exception in any section leaves the file open
            // and incomplete.
            MyXmlTextWriter xWriter = new MyXmlTextWriter(outputFileNamePath, Encoding.UTF8);

            xWriter.Formatting = Formatting.Indented;
            // Writes the XML declaration, which must come before the first element.
            xWriter.WriteStartDocument();

            xWriter.WriteStartElement("RECIPES");
            xWriter.WriteStartElement("RECIPE");

            xWriter.WriteElementStringFullEnd("NAME", proMashRecipe.Header.Name.ToString());
            xWriter.WriteElementStringFullEnd("VERSION", "1");
            xWriter.WriteElementStringFullEnd("TYPE", LookUpHeaderType(proMashRecipe.Header));

            #region Style Section
            WriteStyle(proMashRecipe, xWriter);
            #endregion


            // An empty BREWER is still written, as an explicit empty element pair through the
            // string overload's empty-value branch.
            xWriter.WriteElementStringFullEnd("BREWER", "");
            // Sizes are stored in gallons and written in litres as plain strings. For example, 5
            // gallons becomes about 18.93, formatted by Convert.ToString rather than with the
            // fixed decimals of the numeric overloads.
            xWriter.WriteElementStringFullEnd("BATCH_SIZE", ConvertToLiters(proMashRecipe.Header.BatchSize));
            xWriter.WriteElementStringFullEnd("BOIL_SIZE", ConvertToLiters(proMashRecipe.Header.WortSize));
            xWriter.WriteElementStringFullEnd("BOIL_TIME", proMashRecipe.Header.BoilTime);
            // Efficiency is stored as a fraction and written as a percentage, so 0.75 becomes
            // "75".
            xWriter.WriteElementStringFullEnd("EFFICIENCY", MultiplyBy100(proMashRecipe.Header.Efficiency));
            #region Hops Section
            WriteHops(proMashRecipe, xWriter);
            #endregion
            #region Fermentables Section
            WriteFermentables(proMashRecipe, xWriter);
            #endregion
            #region Misc Section
            WriteMisc(proMashRecipe, xWriter);
            #endregion
            #region Yeast Section
            WriteYeast(proMashRecipe, xWriter);
            #endregion
            #region Watersection
            WriteWater(proMashRecipe, xWriter);
            #endregion
            #region Mash Section
            WriteMash(proMashRecipe, xWriter);
            #endregion
            // Recipe notes are kept on the mash record in proMash, but they are written here at
            // recipe level, after MASH has been closed.
            xWriter.WriteElementStringFullEnd("NOTES", proMashRecipe.Mash.recipe_notes.ToString());
            // Gravity is stored as thousandths above 1. A stored 52 gives 1.052, which the double
            // overload writes as "1.0520".
            xWriter.WriteElementStringFullEnd("OG", ((proMashRecipe.Header.Gravity * .001) + 1));


            // Closes RECIPE, and the next line closes RECIPES. Both must match the two start calls
            // made at the top of this method.
            xWriter.WriteEndElement();
            xWriter.WriteEndElement();
            // Flushes buffered output before Close releases the file.
            xWriter.Flush();
            xWriter.Close();
        }



        #region proMash Value Conversion

        /// <summary>
        /// Converts by way of ounces so that only one kilogram factor exists. For example, 2 lb
        /// becomes 32 oz, then about 0.9072 kg.
        /// </summary>
        public double convertLBToKG(float lb)
        {
            float oz = lb * 16;
            return ConvertOZToKg(oz);
        }

        public double ConvertOZToKg(float oz)
        {
            // Uses 0.0283495231 kg per avoirdupois ounce. The float input is widened to double for
            // the multiplication.
            return oz * .0283495231;
        }

        public string ConvertToLiters(float v)
        {
            // Uses 3.7854 litres per US gallon. The invariant culture keeps a dot as the decimal
            // separator whatever the machine's locale.
            return Convert.ToString(v * 3.7854, CultureInfo.InvariantCulture);
        }

        public string MultiplyBy100(float v)
        {
            // Formats with the invariant culture for the same locale reason as ConvertToLiters.
            return Convert.ToString(v * 100, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Maps 0, 1 and 2 to All Grain, Partial Mash and Extract, and any other code to All Grain.
        /// Code 2 is also what WriteMash checks to skip the synthesized rests.
        /// </summary>
        public string LookUpHeaderType(Header value)
        {
            string strRtn = "";
            switch (value.Type)
            {
                case 0:
                    strRtn = "All Grain";
                    break;
                case 1:
                    strRtn = "Partial Mash";
                    break;
                case 2:
                    strRtn = "Extract";
                    break;
                default:
                    strRtn = "All Grain";
                    break;
            }
            return strRtn;
        }

        /// <summary>
        /// Code 0 maps to AHA and every other code to BJCP.
        /// </summary>
        public string LookUpStyleGuidelines(Style value)
        {
            string strRtn = "";
            switch (value.Guidelines)
            {
                case 0:
                    strRtn = "AHA";
                    break;
                case 1:
                    strRtn = "BJCP";
                    break;
                default:
                    strRtn = "BJCP";
                    break;
            }
            return strRtn;
        }

        /// <summary>
        /// Codes 0 to 4 map to Ale, Lager, Mixed, Mead and Cider, and any other code falls back to
        /// Ale.
        /// </summary>
        public string LookUpStyleCategory(Style value)
        {
            string strRtn = "";
            switch (value.CatType)
            {
                case 0:
                    strRtn = "Ale";
                    break;
                case 1:
                    strRtn = "Lager";
                    break;
                case 2:
                    strRtn = "Mixed";
                    break;
                case 3:
                    strRtn = "Mead";
                    break;
                case 4:
                    strRtn = "Cider";
                    break;
                default:
                    strRtn = "Ale";
                    break;
            }
            return strRtn;
        }

        /// <summary>
        /// The tests run in this order because a hop time of exactly boil time + 1 is also greater
        /// than the boil time. Checking "First Wort" first keeps it from being reported as "Mash".
        /// Positive times up to the boil time fall through to "Boil".
        /// </summary>
        public string LookUpHopsUse(int totalBoilTime, int hopBoilTime)
        {
            string strRtn = "";
            if (hopBoilTime == (totalBoilTime + 1))
            {
                strRtn = "First Wort";
            }
            else if (hopBoilTime > totalBoilTime)
            {
                strRtn = "Mash";
            }
            else if (hopBoilTime == 0)
            {
                strRtn = "Aroma";
            }
            else if (hopBoilTime < 0)
            {
                strRtn = "Dry Hop";
                }
            else
            {
                strRtn = "Boil";
            }
            return strRtn;
        }

        /// <summary>
        /// Codes 1 to 3 map to Bittering, Aroma and Both. Code 0 and any unknown code also give
        /// Both.
        /// </summary>
        public string LookUpHopType(Hop value)
        {
            string strRtn = "";
            switch (value.Type)
            {
                case 1:
                    strRtn = "Bittering";
                    break;
                case 2:
                    strRtn = "Aroma";
                    break;
                case 3:
                    strRtn = "Both";
                    break;
                default:
                    strRtn = "Both";
                    break;
            }
            return strRtn;
        }

        /// <summary>
        /// Three groups of codes are recognised: 0 to 3 map to Whole, 17 to 19 to Plug, and 33 to
        /// 35 to Pellet. Any code outside those groups is treated as Whole.
        /// </summary>
        public string LookUpHopForm(Hop value)
        {
            string strRtn = "";
            switch (value.Form)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    strRtn = "Whole";
                    break;
                case 17:
                case 18:
                case 19:
                    strRtn = "Plug";
                    break;
                case 33:
                case 34:
                case 35:
                    strRtn = "Pellet";
                    break;
                default:
                    strRtn = "Whole";
                    break;
            }
            return strRtn;
        }

        /// <summary>
        /// Codes 1 to 4 map to Grain, Extract, Sugar and Adjunct. Code 0 and any unknown code
        /// produce "Both".
        /// </summary>
        public string LookUpFermentableType(Fermentable value)
        {
            string strRtn = "";
            switch (value.Type)
            {
                case 1:
                    strRtn = "Grain";
                    break;
                case 2:
                    strRtn = "Extract";
                    break;
                case 3:
                    strRtn = "Sugar";
                    break;
                case 4:
                    strRtn = "Adjunct";
                    break;
                default:
                    strRtn = "Both";
                    break;
            }
            return strRtn;
        }

        /// <summary>
        /// Types 2 and 3 (Extract and Sugar above) always give "No", whatever MustMash holds. For
        /// other types, only a MustMash value of exactly 1 gives "Yes".
        /// </summary>
        public string LookUpFermentableMustMash(Fermentable value)
        {
            string strRtn = "";
            if (value.Type == 2 || value.Type == 3)
            {
                strRtn = "No";
            }
            else if (value.MustMash == 1)
            {
                strRtn = "Yes";
            }
            else
            {
                strRtn = "No";
            }
            return strRtn;
        }

        /// <summary>
        /// Codes 0 to 5 map to Spice, Flavor-Fruit, Flavor-Coffee, Other, Fining and Herb. Unknown
        /// codes also give Other.
        /// </summary>
        public string LookUpMiscType(MiscIngredient value)
        {
            string strRtn = "";
            switch (value.Type)
            {
                case 0:
                    strRtn = "Spice";
                    break;
                case 1:
                    strRtn = "Flavor-Fruit";
                    break;
                case 2:
                    strRtn = "Flavor-Coffee";
                    break;
                case 3:
                    strRtn = "Other";
                    break;
                case 4:
                    strRtn = "Fining";
                    break;
                case 5:
                    strRtn = "Herb";
                    break;
                default:
                    strRtn = "Other";
                    break;
            }
            return strRtn;
        }

        /// <summary>
        /// Codes 0 to 2 map to Boil, Primary and Mash, and unknown codes fall back to Boil.
        /// </summary>
        public string LookUpMiscLocation(MiscIngredient value)
        {
            string strRtn = "";
            switch (value.Location)
            {
                case 0:
                    strRtn = "Boil";
                    break;
                case 1:
                    strRtn = "Primary";
                    break;
                case 2:
                    strRtn = "Mash";
                    break;
                default:
                    strRtn = "Boil";
                    break;
            }
            return strRtn;
        }

        /// <summary>
        /// Codes 0 to 3 map to Ale, Lager, Wine and Champagne, and unknown codes fall back to Ale.
        /// </summary>
        public string LookUpYeastType(Yeast value)
        {
            string strRtn = "";
            switch (value.Type)
            {
                case 0:
                    strRtn = "Ale";
                    break;
                case 1:
                    strRtn = "Lager";
                    break;
                case 2:
                    strRtn = "Wine";
                    break;
                case 3:
                    strRtn = "Champagne";
                    break;
                default:
                    strRtn = "Ale";
                    break;
            }
            return strRtn;
        }

        /// <summary>
        /// Codes 0 to 2 map to Dry, Liquid and Slant, and unknown codes fall back to Liquid.
        /// </summary>
        public string LookUpYeastMedium(Yeast value)
        {
            string strRtn = "";
            switch (value.Medium)
            {
                case 0:
                    strRtn = "Dry";
                    break;
                case 1:
                    strRtn = "Liquid";
                    break;
                case 2:
                    strRtn = "Slant";
                    break;
                default:
                    strRtn = "Liquid";
                    break;
            }
            return strRtn;
        }

        /// <summary>
        /// Code 0 maps to High and code 2 to Low. Code 1 and any unknown code give Medium.
        /// </summary>
        public string LookUpYeastFlocculation(Yeast value)
        {
            string strRtn = "";
            switch (value.Flocculation)
            {
                case 0:
                    strRtn = "High";
                    break;
                case 1:
                    strRtn = "Medium";
                    break;
                case 2:
                    strRtn = "Low";
                    break;
                default:
                    strRtn = "Medium";
                    break;
            }
            return strRtn;
        }



        /// <summary>
        /// Unlike the other lookups, this one has no default case. A step code outside 0 to 2
        /// returns an empty string, which is then written as an empty TYPE element.
        /// </summary>
        public string LookUpMashStepType(Step value)
        {
            string strRtn = "";
            switch (value.Type)
            {
                case 0:
                    strRtn = "Infusion";
                    break;
                case 1:
                    strRtn = "Temperature";
                    break;
                case 2:
                    strRtn = "Decoction";
                    break;
            }
            return strRtn;
        }



        /// <summary>
        /// Joins each non-empty note, each prefixed with two spaces and a label. Colour "Gold" plus
        /// hop note "Low" gives "  Color Note: Gold  Hop Note: Low". If all three notes are empty,
        /// the result is empty and NOTES is written as an empty element pair.
        /// </summary>
        public string FormatStyleNoteString(Style value)
        {
            StringBuilder strRtn = new StringBuilder();
            if (value.ColorNote.ToString().Length > 0)
            {
                strRtn.Append("  Color Note: " + value.ColorNote.ToString());
            }
            if (value.MaltNote.ToString().Length > 0)
            {
                strRtn.Append("  Malt Note: " + value.MaltNote.ToString());
            }
            if (value.HopNote.ToString().Length > 0)
            {
                strRtn.Append("  Hop Note: " + value.HopNote.ToString());
            }

            return strRtn.ToString();

        }


        /// <summary>
        /// Reads the same Header.Type field as LookUpHeaderType but maps 0, 1 and 2 to Infusion,
        /// Direct Heat and Decoction, with Infusion as the fallback.
        /// </summary>
        public string LookUpMashType(Header value)
        {
            string strRtn = "";
            switch (value.Type)
            {
                case 0:
                    strRtn = "Infusion";
                    break;
                case 1:
                    strRtn = "Direct Heat";
                    break;
                case 2:
                    strRtn = "Decoction";
                    break;
                default:
                    strRtn = "Infusion";
                    break;
            }
            return strRtn;
        }

        /// <summary>
        /// functions for temperature conversions
        /// </summary>
        public double ConvertCtoF(int valueToConvert)
        {
            // The multiply and divide are done in int before widening to double, so the result is
            // always a whole number. For example, 20 gives 180 / 5 = 36, plus 32 = 68.
            return (((9 * valueToConvert) / 5) + 32);
        }

        public double ConvertFtoC(int valueToConvert)
        {
            // Dividing by 9.0 switches to double arithmetic, so the fraction is kept: 152 gives
            // 120 * 5 / 9.0, about 66.67.
            return (((valueToConvert - 32) * 5) / 9.0);
        }

        /// <summary>
        /// some proMash values are out of range
        /// </summary>
        public int HandleOutOfRangeTemperatures(uint valueToTest)
        {
            // Convert.ToInt32 on a uint throws OverflowException for values above int.MaxValue.
            // Smaller values are passed to the int overload unchanged.
            return HandleOutOfRangeTemperatures(Convert.ToInt32(valueToTest));
        }

        /// <summary>
        /// Decides the unit from the value alone. Anything above 100 is taken as Fahrenheit and
        /// returned as rounded Celsius, so 152 becomes 66.67 and then 67. Values of 100 or below,
        /// including negatives, are returned as they are.
        /// </summary>
        public int HandleOutOfRangeTemperatures(int valueToTest)
        {
            int maxTempsInC = 100;
            if (valueToTest > maxTempsInC)
            {
                return System.Convert.ToInt32(Math.Round(ConvertFtoC(valueToTest)));
            }
            else
            {
                return valueToTest;
            }
        }

        #endregion
    }


    /// <summary>
    /// MyXmlTextWriter class extends extends XmlTextWriter from System.Xml by
    /// adding support for writting text elements using a start tag and end tag even when
    /// it is an empty string.
    /// </summary>
    public class MyXmlTextWriter : System.Xml.XmlTextWriter
    {

        public MyXmlTextWriter(TextWriter w)
            : base(w)
        {

        }
        /// <summary>
        /// The constructor used by WriteBeerXMLFile, writing straight to a file path with the given
        /// encoding.
        /// </summary>
        public MyXmlTextWriter(String file, Encoding encoding)
            : base(file, encoding)
        {
        }
        public MyXmlTextWriter(System.IO.Stream stream, Encoding encoding)
            : base(stream, encoding)
        {
        }

        /// <summary>
        /// Integers are written with two decimals in the invariant culture, so a boil time of 60
        /// becomes "60.00".
        /// </summary>
        public void WriteElementStringFullEnd(string nodeName, int nodeValue)
        {
            this.WriteElementStringFullEnd(nodeName, String.Format(CultureInfo.InvariantCulture, "{0:F2}", nodeValue));
        }
        /// <summary>
        /// Floats are written with four decimals in the invariant culture, so 0.5 becomes "0.5000"
        /// whatever the machine's locale.
        /// </summary>
        public void WriteElementStringFullEnd(string nodeName, float nodeValue)
        {
            this.WriteElementStringFullEnd(nodeName, String.Format(CultureInfo.InvariantCulture, "{0:F4}", nodeValue));
        }
        /// <summary>
        /// Doubles use the same four-decimal invariant format as floats, so converted weights and
        /// gravities such as 1.052 appear as "1.0520".
        /// </summary>
        public void WriteElementStringFullEnd(string nodeName, double nodeValue)
        {
            this.WriteElementStringFullEnd(nodeName, String.Format(CultureInfo.InvariantCulture, "{0:F4}", nodeValue));
        }

        /// <summary>
        /// Always closes with WriteFullEndElement, so an element with no text is written as a start
        /// and end tag pair instead of a self-closing tag. Only a value equal to String.Empty takes
        /// the first branch.
        /// </summary>
        public void WriteElementStringFullEnd(string localName, string value)
        {
            if (String.Empty == value)
            {
                this.WriteStartElement(localName);
                // Turns indentation off while the empty element is written so that no indentation
                // whitespace is placed inside it. The next step resets Formatting to Indented,
                // whatever the setting was before this call.
                Formatting = Formatting.None;
                this.WriteString(value);
                this.WriteFullEndElement();
                Formatting = Formatting.Indented;
            }
            else
            {
                this.WriteStartElement(localName);
                this.WriteString(value);
                this.WriteFullEndElement();
            }
        }
    }
}
