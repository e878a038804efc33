/*
 * Builds the game's content model from a tab-separated content file. TSV.Parse splits the file
 * into named tables, and one parser per table fills the public dictionaries of influences, powers,
 * passives, units (bonuses included), tiers and globals. The parsers run in a fixed order because
 * later tables look up earlier ones by id: powers need influences, and units and bonuses copy
 * powers and passives. While parsing, references from a power to a unit or to another power are
 * stored as pending name links, and LinkPowerParameters resolves them once every table is read.
 * ApplyLevelModifiers then adapts a unit description to a given level by applying stat modifiers
 * and substituting per-level power values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Messages;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using ServiceMessages;
using InGame.Utils;

namespace Common
{
    public class ContentParser
    {
        /// <summary>
        /// Pending reference from a power to a unit (unitParameter) and/or to another power
        /// (chainedPower). Both are held as names because the target may not exist yet: units are
        /// parsed after powers, and a chained power may appear further down the Powers table.
        /// </summary>
        private struct PowerParamLink
        {
            internal UnitPower power;
            internal string unitParameter;
            internal string chainedPower;

            internal PowerParamLink(UnitPower p, string unit, string chain)
            {
                power = p;
                unitParameter = unit;
                chainedPower = chain;
            }

            /// <summary>
            /// Returns a new link with the same three values; the per-unit code then points the
            /// result's power at that unit's own copy.
            /// </summary>
            internal PowerParamLink Copy()
            {
                return new PowerParamLink(power, unitParameter, chainedPower);
            }
        }

        /// <summary>
        /// Filled by ParsePower and extended by ParseUnit and ParseBonus with entries for per-unit
        /// power copies; LinkPowerParameters consumes and clears it at the end of the constructor.
        /// </summary>
        private List<PowerParamLink> powerParamLinks = new List<PowerParamLink>();
        /// <summary>
        /// Keyed by power id; these are the template powers that units copy and that resolved
        /// chainPower links point to.
        /// </summary>
        public Dictionary<string, UnitPower> powers = new Dictionary<string, UnitPower>();
        /// <summary>
        /// Keyed by name; holds rows of both the Units and the Bonuses tables, so a bonus and a
        /// unit with the same name collide on Add.
        /// </summary>
        public Dictionary<string, UnitDescription> units = new Dictionary<string, UnitDescription>();
        public Dictionary<string, PassivePower> passives = new Dictionary<string, PassivePower>();
        /// <summary>
        /// Appended in Tiers table order, with no key.
        /// </summary>
        public List<Tier> tiers = new List<Tier>();
        /// <summary>
        /// One entry per UnitsLevels row, searched linearly by name and level in
        /// ApplyLevelModifiers.
        /// </summary>
        List<UnitLevel> levels = new List<UnitLevel>();

        #region Convenience_structures_last_1
        /// <summary>
        /// Pairs a power with the level to apply, so ApplyLevelModifiers can treat the active and
        /// the automatic power in one loop.
        /// </summary>
        private struct PowerLevel
        {
            public UnitPower power;
            public int level;

            public PowerLevel(UnitPower power, int level)
            {
                this.power = power;
                this.level = level;
            }
        }

        /// <summary>
        /// One UnitsLevels row: the unit name, the level, and the raw modifier string, which is
        /// only parsed when the level is applied.
        /// </summary>
        private class UnitLevel
        {
            public string name;
            public int level;
            public string modifier;
        }
        #endregion

        /// <summary>
        /// Globals rows whose value parses as an invariant-culture float go here; all others go to
        /// globalStrings.
        /// </summary>
        public Dictionary<string, float> globals = new Dictionary<string, float>();
        public Dictionary<string, string> globalStrings = new Dictionary<string, string>();
        public Dictionary<string, Influence> influences = new Dictionary<string, Influence>();

        public ContentParser(string tsv)
        {
            Dictionary<string, object> dict = TSV.Parse(tsv);

            // Order matters: ParsePowers looks up influences, and ParseUnits and ParseBonuses copy
            // from powers and passives, so each table must be parsed after the ones it refers to.
            Action<Dictionary<string, object>>[] parseTable = new Action<Dictionary<string, object>>[]{
                ParseInfluences, ParsePowers, ParsePassives,
                ParseUnits, ParseUnitLevels, 
                ParseBonuses, 
                ParseTiers, ParseGlobals };

            foreach (Action<Dictionary<string, object>> parse in parseTable)
            {
                // A table that throws is logged by method name and skipped. Rows it added before
                // the failure remain and later tables still run, so missing entries surface as
                // lookup errors further on.
                try
                {
                    parse(dict);
                }
                catch (Exception)
                {
                    Logger.LogError("Error parsing content " + parse.Method.Name);
                }
            }

            // Runs last, when units and powers are complete, so unit names and chained-power names
            // can be resolved.
            LinkPowerParameters();
        }

        #region Parsing_code
        /// <summary>
        /// Locates the content file by searching upward from the application base directory, then
        /// parses its whole text.
        /// </summary>
        public static ContentParser Create()
        {
            string path = "/Content/content.tsv.gz";

            // The .gz suffix is stripped, so the path actually read is /Content/content.tsv.
            if (path.EndsWith(".gz"))
            {
                path = path.Substring(0, path.Length - 3);
            }

            // Walk up the folder tree to find the content file
            int parentLevel = 0;
            var contentPath = AppDomain.CurrentDomain.BaseDirectory;
            // Tries the base directory and up to 16 parent levels. If none of them holds the file,
            // the loop stops and ReadAllText below throws for the last path tried.
            while (!File.Exists(contentPath + path) && parentLevel < 16)
            {
                contentPath += "../";
                parentLevel++;
            }

            string file = File.ReadAllText(contentPath + path);
            return new ContentParser(file);
        }

        /// <summary>
        /// Rows with an empty name column are skipped. Every other row is parsed on its own, so one
        /// bad unit is logged and the rest still load.
        /// </summary>
        private void ParseUnits(Dictionary<string, object> dict)
        {
            List<object> table = (List<object>)dict["Units"];

            foreach (List<object> unit in table)
            {
                if (string.IsNullOrEmpty(unit[1].ToString()))
                    continue;

                try
                {
                    ParseUnit(unit);
                }
                catch (Exception e)
                {
                    Logger.LogError("Unit: " + unit[1].ToString() + ": " + e.Message + "\n" + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Accepts a plain number or a percentage: "25%" gives 0.25 and "0.3" gives 0.3. A lone "%"
        /// fails the length check and is passed whole to float.Parse, which throws.
        /// </summary>
        public static float ParseFactor(string value)
        {
            if (value.Length > 1 && value[value.Length-1] == '%')
            {
                return float.Parse(value.Substring(0, value.Length - 1), CultureInfo.InvariantCulture) / 100;
            }
            else
            {
                return float.Parse(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Column indices follow UnitAttribute order; for example, 28 is Powerup, 29 Automatic and
        /// 30 Passive. Any parse failure or unknown power or passive key throws to ParseUnits,
        /// which logs it and leaves the unit out of units.
        /// </summary>
        private void ParseUnit(List<object> unit)
        {
            UnitDescription u = new UnitDescription();
            u.stats = new UnitStats();
            u.stats.name = unit[1].ToString();
            // Floats use the invariant culture, so a decimal point parses the same under every
            // system locale.
            u.stats.range = float.Parse(unit[2].ToString(), CultureInfo.InvariantCulture);
            u.stats.hysteresis = float.Parse(unit[3].ToString(), CultureInfo.InvariantCulture);
            u.stats.dps = int.Parse(unit[4].ToString());
            u.stats.magic_dps = int.Parse((string)unit[5].ToString());
            u.stats.magic_resistance = ParseFactor(unit[6].ToString());
            u.stats.speed = float.Parse(unit[7].ToString(), CultureInfo.InvariantCulture);
            u.stats.attack_rate = float.Parse(unit[8].ToString(), CultureInfo.InvariantCulture);
            u.stats.charge = float.Parse(unit[9].ToString(), CultureInfo.InvariantCulture);
            u.stats.recover = float.Parse(unit[10].ToString(), CultureInfo.InvariantCulture);
            u.stats.radius = float.Parse(unit[11].ToString(), CultureInfo.InvariantCulture);
            u.stats.hp = int.Parse(unit[12].ToString());
            u.stats.hp_regen = int.Parse(unit[13].ToString());
            // index 14 unused
            u.stats.mana_reload_rate = float.Parse(unit[15].ToString(), CultureInfo.InvariantCulture);
            u.stats.shield = float.Parse(unit[16].ToString(), CultureInfo.InvariantCulture);
            u.stats.shield_regen = float.Parse(unit[17].ToString(), CultureInfo.InvariantCulture);
            u.stats.shield_regen_time = float.Parse(unit[18].ToString(), CultureInfo.InvariantCulture);
            u.stats.multiplicity = int.Parse(unit[19].ToString());
            // index 20 unused
            u.stats.statModifiers = Parameter.Split(unit[26].ToString());
            u.stats.hitParams = ParseHitParams(u.stats.statModifiers);
            // Tier cooldowns are optional. When present, each listed value must parse as a float,
            // or the whole unit is dropped.
            if ((unit[27].ToString()).Length > 0)
                Parameter.Split(unit[27].ToString()).ForEach(x => u.stats.tier_cooldowns.Add(float.Parse((string)x, CultureInfo.InvariantCulture)));

            UnitPower p;

            // The unit keeps the result of Copy rather than the entry in powers, and the power
            // type is set on that result.
            if (unit[28].ToString().Trim().Length > 0)
            {
                p = powers[unit[28].ToString()].Copy();
                p.type = PowerType.Active;
                u.active = p;
            }

            PassivePower pa;

            if (unit[30].ToString().Trim().Length > 0)
            {
                pa = passives[unit[30].ToString()].Copy();
                u.passive = pa;
            }

            // An automatic power must name a trigger; without one, the exception drops the whole
            // unit.
            if (unit[29].ToString().Trim().Length > 0)
            {
                p = powers[unit[29].ToString()].Copy();
                p.type = PowerType.Automatic;
                if (string.IsNullOrEmpty(p.trigger))
                {
                    throw new Exception("Automatic powerup without trigger");
                }
                u.automatic = p;
            }
                                    
            // The area attack is optional; its missing keys default to 0.
            if (unit[21].ToString().Length > 0)
            {
                u.stats.areaAttack = new AreaAttack();

                List<string> paramz = Parameter.Split(unit[21].ToString());
                u.stats.areaAttack.radius = Parameter.ParseFloat(paramz, "radius", 0);
                u.stats.areaAttack.first = Parameter.ParseFloat(paramz, "first", 0);
                u.stats.areaAttack.others = Parameter.ParseFloat(paramz, "others", 0);
            }

            // Only the exact text YES turns on continuous attacks; yes or Yes do not.
            u.stats.continuous = unit[22].ToString() == "YES";

            if (unit[23].ToString().Length > 0)
            {
                List<string> parameters = Parameter.Split(unit[23].ToString());

                u.stats.projectile_params = ParseProjectileParams(parameters);
            }

            u.name = unit[1].ToString();
            // Enum.Parse is case-sensitive and throws on an unknown category. Invoker, Tower and
            // Minion map to the same GameObjectType names, and every other category becomes Unit.
            Category c = (Category)(Enum.Parse(typeof(Category), unit[24].ToString()));
            switch (c)
            {
                case Category.Invoker:
                    u.type = GameObjectType.Invoker;
                    break;
                case Category.Tower:
                    u.type = GameObjectType.Tower;
                    break;
                case Category.Minion:
                    u.type = GameObjectType.Minion;
                    break;
                default:
                    u.type = GameObjectType.Unit;
                    break;
            }

            u.stats.element = (Element)(Enum.Parse(typeof(Element), unit[25].ToString()));

            u.unitType = UnitType.None;

            // powerParamLinks have references to the power objects only in parse stage,
            // replace them with proper connections after power descriptions are set.
            List<PowerParamLink> references = new List<PowerParamLink>();
            // The pending links name the template power objects. For each link whose power id
            // matches this unit's active or automatic copy, a duplicate pointing at the copy is
            // queued, so LinkPowerParameters also fills unitParameter and chainPower on the copy.
            // Links queued for earlier units' copies share the same id and match too, adding
            // repeat entries that resolve to the same targets.
            foreach (PowerParamLink link in powerParamLinks)
            {
                if (u.active != null && u.active.id == link.power.id)
                {
                    PowerParamLink n = link.Copy();
                    n.power = u.active;
                    references.Add(n);
                }
                if (u.automatic != null && u.automatic.id == link.power.id)
                {
                    PowerParamLink n = link.Copy();
                    n.power = u.automatic;
                    references.Add(n);
                }
            }
            // Added after the loop because adding to powerParamLinks while enumerating it would
            // make the foreach throw.
            powerParamLinks.AddRange(references);

            // A duplicate name throws here, after the links above were already appended.
            units.Add(u.name, u);   
        }

        /// <summary>
        /// Defaults apply for absent keys: speed is 20, ground shooting is on, and the rest are off
        /// or 0. chain is forced false whenever ride is true, so a row with both ride and chain set
        /// gives chain false.
        /// </summary>
        public static ProjectileParams ParseProjectileParams(List<string> parameters)
        {
            ProjectileParams p = new ProjectileParams();
            p.speed = Parameter.ParseFloat(parameters, "proj_speed", 20);
            p.miss = Parameter.ParseFloat(parameters, "miss", 0);
            p.follow = Parameter.ParseBool(parameters, "follow", false);
            p.ride = Parameter.ParseBool(parameters, "ride", false);
            p.shootGround = Parameter.ParseBool(parameters, "proj_shoot_ground", true);
            p.groundTarget = Parameter.ParseFloat(parameters, "proj_ground", 0);
            p.chain = !p.ride && Parameter.ParseBool(parameters, "chain", false);
            return p;
        }

        /// <summary>
        /// Absent keys give 0 hits and a hit cooldown of 0, and launch_now stays true unless it is
        /// set false.
        /// </summary>
        public static PlaceTrapPowerup.Parameters ParsePlaceTrapParams(List<string> parameters)
        {
            return new PlaceTrapPowerup.Parameters()
            {
                hits = Parameter.ParseInt(parameters, "hits", 0),
                cooldown = Parameter.ParseFloat(parameters, "hit_cooldown", 0),
                launch_now = Parameter.ParseBool(parameters, "launch_now", true)
            };
        }

        /// <summary>
        /// fraction and fraction_cooldown default to 1; every other numeric key defaults to 0.
        /// </summary>
        public static HitParams ParseHitParams(List<string> parameters)
        {
			HitParams p = new HitParams ();
			p.damage = Parameter.ParseFloat(parameters, "damage", 0);
			p.magic_damage = Parameter.ParseFloat(parameters, "magic_damage", 0);
			p.fraction = Parameter.ParseInt(parameters, "fraction", 1);
            p.fractionCooldown = Parameter.ParseFloat(parameters, "fraction_cooldown", 1);
			p.heal = Parameter.ParseFloat(parameters, "heal", 0);
            p.shield = Parameter.ParseFloat(parameters, "shield", 0);
			p.stun_time = Parameter.ParseFloat(parameters, "stun_time", 0);
            // shove_amount holds one of two quantities. With shove_distance present, it is that
            // distance and shove_to_distance is true; otherwise it is shove_time. For example,
            // only shove_time=0.5 gives an amount of 0.5 with the flag false.
            p.shove_to_distance = Parameter.Has(parameters, "shove_distance");
            if (p.shove_to_distance)
            {
                p.shove_amount = Parameter.ParseFloat(parameters, "shove_distance", 0);
            }
            else
            {
                p.shove_amount = Parameter.ParseFloat(parameters, "shove_time", 0);
            }
            p.shove_speed = Parameter.ParseFloat(parameters, "shove_speed", 0);
            // Leech values go through Parameter.ParseFactor instead of ParseFloat.
            p.health_leech = Parameter.ParseFactor(parameters, "health_leech", 0);
            p.shield_leech = Parameter.ParseFactor(parameters, "shield_leech", 0);
            p.shield_piercing = Parameter.ParseBool(parameters, "shield_piercing", false);
            p.evade = Parameter.ParseFloat(parameters, "evade", 0);

			return p;
        }

        /// <summary>
        /// The destination part reads lane and delta from the same parameter list as spawn.
        /// </summary>
        public static TeleportPowerup.Parameters ParseTeleportParameters(List<string> parameters)
        {
            return new TeleportPowerup.Parameters()
            {
                destination = ParseDestinationParameters(parameters),
                spawn = Parameter.ParseBool(parameters, "spawn", false)
            };
        }


        /// <summary>
        /// lane defaults to Same and delta to 0 when absent.
        /// </summary>
        public static DestinationUtils.Parameters ParseDestinationParameters(List<string> parameters)
        {
            return new DestinationUtils.Parameters()
            {
                lane = Parameter.ParseEnum<DestinationUtils.Lane>(parameters, "lane", DestinationUtils.Lane.Same),
                posXDelta = Parameter.ParseFloat(parameters, "delta", 0)
            };
        }

        /// <summary>
        /// Names the Units table columns in order. ParseUnit reads them by the matching numbers
        /// (Area is 21, Category 24), so columns 0, 14 and 20 are not read.
        /// </summary>
        private enum UnitAttribute
        {
            HeroCode_UNUSED,
            Name,
            Range,
            Hysteresis,
            DPS,
            MagicDPS,
            MagicResistance,
            Speed,
            AttackSpeed,
            Charge,
            Recover,
            Size,
            Hp,
            HpRegen,
            ManaSkill,
            ManaReloadRate,
            Shield,
            ShieldRegen,
            ShieldRegenTime,
            Multiplicity,
            Damage_UNUSED,
            Area,
            Continuous,
            Projectile,
            Category,
            Element,
            HitParams,
            TierCooldowns,
            Powerup,
            Automatic,
            Passive
        }

        /// <summary>
        /// The name column is filled only on the first row of each unit, and empty names inherit
        /// the last one seen. For example, rows A/1 then blank/2 yield A level 1 and A level 2, and
        /// rows before the first name get an empty name. There is no per-row catch, so a bad level
        /// number ends the table with earlier rows kept.
        /// </summary>
        private void ParseUnitLevels(Dictionary<string, object> dict)
        {
            List<object> table = (List<object>)dict["UnitsLevels"];
            string lastSeen = string.Empty;

            foreach (List<object> item in table)
            {
                UnitLevel l = new UnitLevel();
                if (item[0].ToString().Length > 0)
                {
                    lastSeen = item[0].ToString();
                }
                l.name = lastSeen;
                l.level = int.Parse(item[1].ToString());
                l.modifier = item[2].ToString();
                levels.Add(l);
            }
        }

        /// <summary>
        /// Each row is parsed in isolation. A bad enum, a bad flag list or a duplicate id is logged
        /// and that influence is left out, which later makes any power naming it fail.
        /// </summary>
        private void ParseInfluences(Dictionary<string, object> dict)
        {
            List<object> table = (List<object>)dict["Influences"];

            foreach (List<object> item in table)
            {
                try
                {
                    Influence i = new Influence();
                    i.id = item[(int)InfluenceRow.Id].ToString();
                    i.type = (InfluenceType)(Enum.Parse(typeof(InfluenceType), item[(int)InfluenceRow.Type].ToString()));

                    List<string> p = Parameter.Split(item[(int)InfluenceRow.Params].ToString());
                    i.distance = Parameter.ParseFloat(p, "distance", 0);
                    i.radius = Parameter.ParseFloat(p, "radius", 0);
                    i.count = Parameter.ParseInt(p, "count", 0);
                    // Each boolean key that is true adds its flag; absent keys leave flags
                    // unchanged.
                    if (Parameter.ParseBool(p, "elasticTarget", false))
                    {
                        i.flags |= InfluenceFlags.ElasticTarget;
                    }
                    if (Parameter.ParseBool(p, "sort", false))
                    {
                        i.flags |= InfluenceFlags.Sort;
                    }
                    if (Parameter.ParseBool(p, "forceSameLane", false))
                    {
                        i.flags |= InfluenceFlags.ForceSameLane;
                    }
                    if (Parameter.ParseBool(p, "all", false))
                    {
                        i.flags |= InfluenceFlags.All;
                    }
                    string side = item[(int)InfluenceRow.Side].ToString();
                    // An empty side column means InfluenceSide.All; otherwise the text must be an
                    // exact InfluenceSide name.
                    i.side = side.Count() == 0 ? InfluenceSide.All : (InfluenceSide)(Enum.Parse(typeof(InfluenceSide), side));
                    i.units = (GameObjectType)(TextUtils.ParseFlags<GameObjectType>(item[(int)InfluenceRow.Units].ToString(), TextUtils.FirstCaps));
                    i.block = (GameObjectType)(TextUtils.ParseFlags<GameObjectType>(item[(int)InfluenceRow.Block].ToString(), TextUtils.FirstCaps));
                    i.sortFormula = item[(int)InfluenceRow.SortFormula].ToString();

                    influences.Add(i.id, i);
                }
                catch (Exception e)
                {
                    Logger.LogError("Influence: " + item[(int)InfluenceRow.Id].ToString() + ": " + e.Message + "\n" + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Column positions of the Influences table; note that Block comes after SortFormula.
        /// </summary>
        private enum InfluenceRow
        {
            Id,
            Type,
            Params,
            Side,
            Units,
            SortFormula,
            Block
        }

        /// <summary>
        /// One bad power is logged by its id and skipped. It is then missing from powers, so units
        /// that name it fail later.
        /// </summary>
        private void ParsePowers(Dictionary<string, object> dict)
        {
            List<object> table = (List<object>)dict["Powers"];

            foreach (List<object> item in table)
            {
                try
                {
                    ParsePower(item);
                }
                catch (Exception e)
                {
                    Logger.LogError("Power: " + item[0].ToString() + ": " + e.Message + "\n" + e.StackTrace);
                }
            }
        }
        /// <summary>
        /// Column positions of the Powers table: ten per-level values from Level1 to Level10 (14 to
        /// 23), then up to three optional visual stat columns (24 to 26).
        /// </summary>
        private enum PowerAttr
        {
            Id,
            Influence,
            Action,
            ProjectileInfluence,
            Trigger,
            Cost,
            Charge,
            Recover,
            NoReturn,
            Cooldown,
            Parameters,
            UnitParameter,
            ChainedPower,
            Tags,
            Level1,
            Level2,
            Level3,
            Level4,
            Level5,
            Level6,
            Level7,
            Level8,
            Level9,
            Level10,

            VisualStat1,
            VisualStat2,
            VisualStat3
        }

        private void ParsePower(List<object> power)
        {
            UnitPower p = new UnitPower();
            p.id = power[(int)PowerAttr.Id].ToString();
            // The influence lookup throws KeyNotFoundException when the id is unknown or the
            // Influences table failed, which drops the power.
            p.influence = influences[power[(int)PowerAttr.Influence].ToString()];
            p.action = (ActionType)(Enum.Parse(typeof(ActionType), power[(int)PowerAttr.Action].ToString()));
            if (!string.IsNullOrEmpty(power[(int)PowerAttr.ProjectileInfluence].ToString()))
            {
                p.projectile_influence = influences[power[(int)PowerAttr.ProjectileInfluence].ToString()];
            }
            // A projectile power without a projectile influence is only logged; it is still
            // registered.
            if (p.action == ActionType.Projectile && p.projectile_influence == null)
            {
                Logger.LogError("Missing influence in Projectile powerup: " + p.id);
            }
            p.trigger = power[(int)PowerAttr.Trigger].ToString();
            // An empty cost means 0, but charge, recover, cooldown and noReturn have no default
            // and must be numbers.
            p.cost = power[(int)PowerAttr.Cost].ToString().Length > 0 ? int.Parse(power[(int)PowerAttr.Cost].ToString()) : 0;
            p.charge = float.Parse(power[(int)PowerAttr.Charge].ToString(), CultureInfo.InvariantCulture);
            p.recover = float.Parse(power[(int)PowerAttr.Recover].ToString(), CultureInfo.InvariantCulture);
            p.cooldown = float.Parse(power[(int)PowerAttr.Cooldown].ToString(), CultureInfo.InvariantCulture);
            p.noReturn = float.Parse(power[(int)PowerAttr.NoReturn].ToString(), CultureInfo.InvariantCulture);
            p.parameters = Parameter.Split(power[(int)PowerAttr.Parameters].ToString());
            p.unitParameter = null;
            string unitName = power[(int)PowerAttr.UnitParameter].ToString();
            string chainedPower = power[(int)PowerAttr.ChainedPower].ToString();
            // The unit and the chained power are stored as names now and resolved in
            // LinkPowerParameters, since units are parsed later and a chained power may sit
            // further down this table.
            if (!string.IsNullOrEmpty(unitName) || !string.IsNullOrEmpty(chainedPower))
            {
                powerParamLinks.Add(new PowerParamLink(p, unitName, chainedPower));
            }
            // Reads ten level values, one per Level column, and an empty cell gives 1. For
            // example, a row filled only for levels 1 to 3 yields those three values, then seven
            // 1s. These cells are indexed without a count check, so a row must reach the Level10
            // column.
            for (int i = (int)PowerAttr.Level1; i < (int)PowerAttr.VisualStat1; i++)
            {
                p.levels.Add(!string.IsNullOrEmpty(power[i].ToString()) ? float.Parse(power[i].ToString(), CultureInfo.InvariantCulture) : 1f);
            }

            // Visual stats are optional trailing columns. Reading stops at the end of the row or
            // at the first empty cell, so a filled third column after an empty second one is
            // ignored.
            for (int i = (int)PowerAttr.VisualStat1; i <= (int)PowerAttr.VisualStat3; i++)
            {
                if (power.Count <= i)
                    break;

                if (string.IsNullOrEmpty(power[i].ToString()))
                    break;

                List<string> paramz = Parameter.Split(power[i].ToString());

                UnitPowerVisualStat vs = new UnitPowerVisualStat();
                vs.icon = Parameter.ParseString(paramz, "icon", string.Empty);
                vs.text = Parameter.ParseString(paramz, "text", string.Empty);
                vs.text_parameters = Parameter.ParseString(paramz, "text_params", string.Empty);
                vs.text_tooltip = Parameter.ParseString(paramz, "tooltip", string.Empty);
                p.visualStats.Add(vs);
            }

            // A duplicate id throws here, after the link above was already recorded.
            powers.Add(power[(int)PowerAttr.Id].ToString(), p);
        }

        /// <summary>
        /// Turns each pending link's names into object references: unitParameter becomes an entry
        /// in units and chainPower an entry in powers. A failed lookup is logged and the next link
        /// is tried. Because both lookups share one try, an unknown unit name also skips the
        /// chained power of that link.
        /// </summary>
        private void LinkPowerParameters()
        {
            foreach (PowerParamLink link in powerParamLinks)
            {
                if (link.power != null)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(link.unitParameter))
                        {
                            link.power.unitParameter = units[link.unitParameter];
                        }
                        if (!string.IsNullOrEmpty(link.chainedPower))
                        {
                            link.power.chainPower = powers[link.chainedPower];
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Linking power parameters: " + link.power.id + ": " + e.ToString() + "\n" + e.StackTrace);
                    }
                }
            }
            // Cleared, so the pending list holds nothing after construction.
            powerParamLinks.Clear();
        }

        /// <summary>
        /// There is no per-row catch: a duplicate id ends the table there, keeping the passives
        /// added before it.
        /// </summary>
        private void ParsePassives(Dictionary<string, object> dict)
        {
            List<object> table = (List<object>)dict["Passives"];

            foreach (List<object> item in table)
            {
                PassivePower p = new PassivePower();
                p.id = item[(int)PassiveAttr.Id].ToString();
                p.trigger = item[(int)PassiveAttr.Trigger].ToString();
                p.attacker_tags = Parameter.Split(item[(int)PassiveAttr.AttackerTags].ToString());
                p.enemy_tags = Parameter.Split(item[(int)PassiveAttr.EnemyTags].ToString());
                p.effect = item[(int)PassiveAttr.Effect].ToString();
                p.parameters = Parameter.Split(item[(int)PassiveAttr.Parameters].ToString());

                passives.Add(p.id, p);
            }
        }

        private enum PassiveAttr
        {
            Id,
            Trigger,
            AttackerTags,
            EnemyTags,
            Effect,
            Parameters
        }

        /// <summary>
        /// Column positions of the Tiers table; ParseTiers does not read the tier column itself.
        /// </summary>
        private enum TierColumn
        {
            tier,
            time,
            spawn_minion_cooldown,
            mana_reload_multiplier,
            spawn_modifier
        }

        /// <summary>
        /// Rows are appended in table order. A bad number stops the rest of the table, since no
        /// per-row catch exists.
        /// </summary>
        private void ParseTiers(Dictionary<string, object> dict)
        {
            List<object> table = (List<object>)dict["Tiers"];

            foreach (List<object> item in table)
            {
                Tier t = new Tier();
                t.time = int.Parse(item[(int)TierColumn.time].ToString());
                t.spawnMinionAutoCooldown = int.Parse(item[(int)TierColumn.spawn_minion_cooldown].ToString());
                t.manaReloadMultiplier = float.Parse(item[(int)TierColumn.mana_reload_multiplier].ToString(), CultureInfo.InvariantCulture);
                t.spawnModifier = item[(int)TierColumn.spawn_modifier].ToString();

                tiers.Add(t);
            }
        }

        /// <summary>
        /// Sorts each name/value row by whether the value parses as an invariant-culture float.
        /// NumberStyles.Float accepts forms such as 1.5, -2 and 1e3, so "1.5" goes to globals as
        /// 1.5 and "abc" goes to globalStrings. A duplicate name throws on Add and is logged per
        /// row.
        /// </summary>
        private void ParseGlobals(Dictionary<string, object> dict)
        {
            List<object> table = (List<object>)dict["Globals"];

            foreach (List<object> item in table)
            {
                try
                {
                    string name = item[0].ToString();
                    string value = item[1].ToString();
                    float f;
                    if (Single.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                    {
                        globals.Add(name, f);
                    }
                    else
                    {
                        globalStrings.Add(name, value);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError("Global: " + item[0].ToString() + ": " + e.ToString() + "\n" + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Adapts a unit description to a level, and with no service unit all three levels are 0.
        /// Stat modifiers come from the UnitsLevels row matching the description's name and level.
        /// The active and automatic powers, and every power reached through their chainPower links,
        /// get their per-level value substituted for {L}.
        /// </summary>
        public void ApplyLevelModifiers(Unit serviceUnit, UnitDescription description)
        {
            description.level = (serviceUnit == null ? 0 : serviceUnit.level);
            int powerLevel = (serviceUnit == null ? 0 : serviceUnit.power_level);
            int autoLevel = (serviceUnit == null ? 0 : serviceUnit.auto_level);

            // SingleOrDefault returns null when no row matches, which leaves the stats unchanged.
            // It throws when two rows share a name and level.
            UnitLevel desiredLevel = levels.SingleOrDefault(o => o.name == description.name && o.level == description.level);
            if (desiredLevel != null)
            {
                List<StatModifier> mods = StatsComponent.ParseModifiers(Parameter.Split(desiredLevel.modifier), true);
                // description.stats is passed by ref, so Mofidy can replace the stored stats with
                // its result.
                StatsComponent.Mofidy(mods, ref description.stats, description.stats, null);
            }

            List<PowerLevel> leveled = new List<PowerLevel>();
            // A null active or automatic power is still added to the list; the while loop below
            // simply does nothing for it.
            leveled.Add(new PowerLevel(description.active, powerLevel));
            leveled.Add(new PowerLevel(description.automatic, autoLevel));
            foreach (PowerLevel p in leveled)
            {
                UnitPower powerup = p.power;
                while (powerup != null)
                {
                    try
                    {
                        // Level n uses levels[n - 1], and levels 0 or below use levels[0]; for
                        // example, power level 3 substitutes levels[2]. An index past the ten
                        // entries throws, and the catch falls back to the level 1 value.
                        var idx = p.level <= 0 ? 0 : p.level - 1;
                        powerup.parameters = Parameter.Replace<float>(powerup.parameters, powerup.levels[idx], "{L}");
                    }
                    catch (Exception)
                    {
                        powerup.parameters = Parameter.Replace<float>(powerup.parameters, powerup.levels[0], "{L}");
                    }

                    if (powerup.unitParameter != null)
                    {
                        // The spawned unit's level is read from the level key after substitution,
                        // defaulting to powerLevel for both the active and the automatic chain.
                        // That level's UnitsLevels modifiers are applied to the unit held in
                        // unitParameter.
                        int level = Parameter.ParseInt(powerup.parameters, "level", powerLevel);
                        UnitLevel spawnLevel = levels.SingleOrDefault(o => o.name == powerup.unitParameter.name && o.level == level);
                        if (spawnLevel != null)
                        {
                            List<StatModifier> mods = StatsComponent.ParseModifiers(Parameter.Split(spawnLevel.modifier), true);
                            StatsComponent.Mofidy(mods, ref powerup.unitParameter.stats, powerup.unitParameter.stats, null);
                        }
                    }
                    // Follows the chain, so chained powers get the same level as the power that
                    // starts it.
                    powerup = powerup.chainPower;
                }
            }
        }

        /// <summary>
        /// Bonus rows with an empty name are skipped; the others are parsed and any failure is
        /// logged row by row.
        /// </summary>
        private void ParseBonuses(Dictionary<string, object> dict)
        {
            List<object> table = (List<object>)dict["Bonuses"];

            foreach (List<object> item in table)
            {
                string name = item[0].ToString();
                if (!string.IsNullOrEmpty(name))
                {
                    try
                    {
                        ParseBonus(item);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Bonus: " + name + ": " + e.Message + "\n" + e.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Column positions of the Bonuses table. ParseBonus reads them by the same numbers, with
        /// size going to radius and anticipation to charge.
        /// </summary>
        private enum BonusColumns
        {
            id,
            effect,
            type,
            hp,
            range,
            multiplicity,
            size,
            anticipation
        }

        /// <summary>
        /// Bonus type names with fixed numeric values. ParseBonus parses the name here and casts
        /// the number (16, 32 or 64) straight into GameObjectType.
        /// </summary>
        private enum BonusTypes
        {
            Pickup = 16,
            Control = 32,
            Break = 64
        }

        /// <summary>
        /// Builds a UnitDescription for a bonus with only hp, range, multiplicity, type, radius and
        /// charge set, plus an active power taken from the effect column.
        /// </summary>
        private void ParseBonus(List<object> item)
        {
            UnitDescription unit = new UnitDescription();
            string name = item[0].ToString();
            // The entry is registered before any field is parsed. A later failing column leaves an
            // entry with the fields set up to that point, and a name already taken by a unit
            // throws before anything else.
            units.Add(name, unit);

            unit.name = name;
            unit.stats = new UnitStats();
            unit.stats.name = name;
            unit.stats.hp = int.Parse(item[3].ToString());
            unit.stats.range = float.Parse(item[4].ToString(), CultureInfo.InvariantCulture);
            unit.stats.multiplicity = int.Parse(item[5].ToString());
            // The type must be a BonusTypes name; Enum.Parse throws on any other text.
            unit.type = (GameObjectType)(Enum.Parse(typeof(BonusTypes), item[2].ToString()));
            unit.stats.radius = float.Parse(item[6].ToString(), CultureInfo.InvariantCulture);
            unit.stats.charge = float.Parse(item[7].ToString(), CultureInfo.InvariantCulture);

            UnitPower p;

            // A non-empty effect names a power id; an unknown id throws KeyNotFoundException.
            if (item[1].ToString().Trim().Length > 0)
            {
                p = powers[item[1].ToString()].Copy();
                p.type = PowerType.Active;
                unit.active = p;
            }

            List<PowerParamLink> references = new List<PowerParamLink>();
            // Queues links for the bonus's power copy the same way ParseUnit does, so
            // LinkPowerParameters also resolves that copy's unit and chained power.
            foreach (PowerParamLink link in powerParamLinks)
            {
                if (unit.active != null && unit.active.id == link.power.id)
                {
                    PowerParamLink n = link.Copy();
                    n.power = unit.active;
                    references.Add(n);
                }
            }
            powerParamLinks.AddRange(references);
        }

        #endregion
    }
}
