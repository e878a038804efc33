/*
 * Manages a player's quest slots: the profile's quest list holds NUM_QUESTS active slots followed
 * by as many queued slots, and each queued entry is locked while it waits to replace its active
 * partner at index minus NUM_QUESTS. Fill and ValidateProfileQuests repair that list against the
 * content definitions and draw new quests through AvailableQuests, CreateQuest and FilterQuest.
 * OnTrigger feeds gameplay events into UpdateCondition and marks stages complete, and
 * EvaluateCurrentState replays the player's unit upgrades as such events. Claim pays stage rewards
 * and locks the slot with a timestamp, after which GetNext or Pass (both via RemoveMission) put a
 * chained or queued quest in the slot and call Fill again. CanPass, CanGetNext and CostToGetNext
 * compare that timestamp with the quest's timePass and timeNext hours, and PayToGetNext moves it
 * back in exchange for gems.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ServiceMessages;
using Common;
using InGame.Utils;

namespace Model
{
    /// <summary>
    /// Static helpers that hold no state of their own; everything they change lives in the
    /// PlayerProfileData passed in, chiefly quests, questRegister and gems, while the parser
    /// supplies the definitions and the NUM_QUESTS global.
    /// </summary>
    public class Quests
    {
        /// <summary>
        /// Pads the quest list to at least twice NUM_QUESTS entries without trimming it, then
        /// repairs or fills each entry. After that it locks each queued entry in the upper half and
        /// stamps active entries that have no timestamp with the current UTC time. Example with
        /// NUM_QUESTS 3: the list becomes six entries, indexes 3 to 5 are locked and 0 to 2 get
        /// timestamps.
        /// </summary>
        public static void Fill(PlayerProfileData profile, Lanes.MetaContentParser content, bool giveFirst = false)
        {
            // Here NUM_QUESTS is the total slot count, double the global; the other methods read
            // the global itself as the active slot count.
            int NUM_QUESTS = content.Globals.GetInt("NUM_QUESTS") * 2;

            // A new unseeded Random for each call, shared by every slot drawn during this fill.
            Random random = new Random();

            while (profile.quests.Count < NUM_QUESTS)
            {
                // ValidateProfileQuest treats these null placeholders as invalid and draws a quest
                // for them.
                profile.quests.Add(null);
            }

            ValidateProfileQuests(profile, content, random, giveFirst);

            // Locking the queued half keeps OnTrigger from advancing those quests until
            // RemoveMission promotes one.
            for (int i = NUM_QUESTS / 2; i < NUM_QUESTS; i++)
            {
                if (profile.quests[i] != null)
                {
                    profile.quests[i].locked = true;
                }
            }

            for (int i = 0; i < NUM_QUESTS / 2; i++)
            {
                // Only empty timestamps are set, so a quest promoted or claimed earlier keeps its
                // stamp, while newly drawn or chained quests start their timers here.
                if (profile.quests[i] != null && string.IsNullOrEmpty(profile.quests[i].timestamp))
                {
                    profile.quests[i].timestamp = Now();
                }
            }
        }

        /// <summary>
        /// Indexes are validated in ascending order, so any move from a queued slot down to an
        /// active one happens before the loop reaches that queued index, and by then it holds a
        /// freshly drawn quest. EvaluateCurrentState runs last so that current unit upgrades count
        /// toward the repaired quests.
        /// </summary>
        public static void ValidateProfileQuests(PlayerProfileData profile, Lanes.MetaContentParser content, Random random, bool giveFirst = false)
        {
            for (int i = 0; i < profile.quests.Count; i++)
            {
                ValidateProfileQuest(profile, content, random, i, giveFirst);
            }

            EvaluateCurrentState(profile, content);
        }

        private static void EvaluateCurrentState(PlayerProfileData profile, Lanes.MetaContentParser metacontent)
        {
            // Gathers every condition of each content quest that currently sits in some profile
            // slot; null slots are ignored.
            IEnumerable<Condition> conditions = metacontent.quests.Where(q => profile.quests.Where(p => p != null && p.id == q.Value.id).Any()).SelectMany(q => q.Value.stages.SelectMany(s => s.conditions));
            // Each flag says whether some held quest has a condition with that upgrade trigger;
            // only these trigger kinds are replayed below.
            bool upgradeCompleted = conditions.Where(c => c.trigger == "upgrade").Any(),
                levelCompleted = conditions.Where(c => c.trigger == "upgrade_level").Any(),
                autoCompleted = conditions.Where(c => c.trigger == "upgrade_auto").Any(),
                powerCompleted = conditions.Where(c => c.trigger == "upgrade_power").Any();
            // When no held quest uses an upgrade trigger nothing is replayed, so other condition
            // kinds never progress through this method.
            if (upgradeCompleted || levelCompleted || autoCompleted || powerCompleted)
            {
                // One context is reused for all units and triggers; its trigger, value and
                // contextValues are overwritten before each dispatch.
                TriggerContext context = new TriggerContext();
                context.contextValues.Add("level", 0f);
                context.contextValues.Add("auto_level", 0f);
                context.contextValues.Add("power_level", 0f);
                context.with = TriggerContext.UnitsFromProfile(profile, metacontent, TriggerContext.Team.Player, true);

                // Units at level 0 are skipped. For each remaining unit, the key named after the
                // unit holds the value for the current trigger, and it is removed once the unit is
                // done so the next unit starts without it.
                foreach(ServiceMessages.Unit u in profile.units.Where(u => u.level > 0))
                {
                    context.contextValues.Add(u.name, 0f);

                    if (upgradeCompleted)
                    {
                        // The plain upgrade trigger counts as 1 and puts all three of the unit's
                        // levels in contextValues.
                        context.trigger = "upgrade";
                        context.value = 1;
                        context.contextValues["level"] = u.level;
                        context.contextValues["auto_level"] = u.auto_level;
                        context.contextValues["power_level"] = u.power_level;
                        // Each replayed trigger goes to both quests and achievements with
                        // EGameMode.None, which UpdateCondition treats as matching every mode.
                        OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                        Achievements.OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                    }

                    if (levelCompleted)
                    {
                        context.trigger = "upgrade_level";
                        // The level triggers carry the absolute level, and UpdateCondition assigns
                        // rather than adds it for upgrade triggers, so replaying the same state
                        // twice gives the same progress. Example: a unit at level 5 sets both
                        // value and contextValues[name] to 5.
                        context.value = u.level;
                        context.contextValues[u.name] = u.level;
                        OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                        Achievements.OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                    }

                    if (autoCompleted)
                    {
                        context.trigger = "upgrade_auto";
                        context.value = u.auto_level;
                        context.contextValues[u.name] = u.auto_level;
                        OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                        Achievements.OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                    }

                    if (powerCompleted)
                    {
                        context.trigger = "upgrade_power";
                        context.value = u.power_level;
                        context.contextValues[u.name] = u.power_level;
                        OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                        Achievements.OnTrigger(Common.EGameMode.None, profile, metacontent, context);
                    }

                    context.contextValues.Remove(u.name);
                }
            }
        }

        private static void ValidateProfileQuest(PlayerProfileData profile, Lanes.MetaContentParser content, Random random, int i, bool giveFirst)
        {
            // An entry needs replacing when the index is past the end of the list, the entry is
            // null, its id is no longer in content, or its content slot is below -1. Quests with
            // slot -1 are kept here even though AvailableQuests never offers them.
            if (profile.quests.Count <= i || profile.quests[i] == null || !content.quests.Keys.Contains(profile.quests[i].id) || content.quests[profile.quests[i].id].slot < -1)
            {
                // This is the global value itself, the active slot count.
                int NUM_QUESTS = content.Globals.GetInt("NUM_QUESTS");

                // Si hay algo guardado en el lado contrario lo siguiente, mover.
                if (i < NUM_QUESTS && i + NUM_QUESTS < profile.quests.Count && profile.quests[i + NUM_QUESTS] != null)
                {
                    // The queued quest becomes active, unlocked and with no timestamp, so Fill
                    // stamps it afterwards with the current time.
                    profile.quests[i] = profile.quests[i + NUM_QUESTS];
                    profile.quests[i].locked = false;
                    profile.quests[i].timestamp = null;
                    profile.quests[i + NUM_QUESTS] = null;
                    // i is a local copy, so moving it to the emptied queued index only redirects
                    // the FillQuestSlot call below and leaves the caller's loop counter alone.
                    // Example with NUM_QUESTS 3: an invalid slot 1 takes the quest from slot 4,
                    // and slot 4 is refilled.
                    i += NUM_QUESTS;
                }

                // When there is no queued quest to move, the invalid slot itself is refilled, and
                // it stays null if no candidate passes.
                FillQuestSlot(profile, content, random, i, giveFirst);
            }
            else
            {
                // Valid entry: its stages and conditions are matched by position against the
                // content definition, keeping progress wherever ids still agree.
                QuestProgress questp = profile.quests[i];
                Quest quest = content.quests[questp.id];

                int s = 0;
                for (; s < quest.stages.Count; s++)
                {
                    QuestStage stage = null;
                    // Missing or null stages get a fresh stage; for an existing stage, stage stays
                    // null and the else branch below runs instead.
                    if (s >= questp.stages.Count)
                    {
                        stage = new QuestStage();
                        questp.stages.Add(stage);
                    }
                    else if (questp.stages[s] == null)
                    {
                        questp.stages[s] = stage = new QuestStage();
                    }

                    if (stage != null)
                    {
                        // Esto se ejecuta solo si no hay creado ningún stage
                        foreach (Condition c in quest.stages[s].conditions)
                        {
                            ConditionProgress cp = new ConditionProgress();
                            cp.id = c.id;
                            stage.conditions.Add(cp);
                        }
                    }
                    else
                    {
                        // Si hay un stage creado, seguimos comprobando si hay que actualizar alguna condición que falte
                        QuestStage stagep = questp.stages[s];
                        Quest.Stage quests = quest.stages[s];
                        int c = 0;
                        for (; c < quests.conditions.Count; c++)
                        {
                            ConditionProgress convp = null;
                            // A condition progress is kept only when it exists, is not null and
                            // has the same id as the content condition at that position; otherwise
                            // a fresh one with zero progress replaces it. Example: content
                            // conditions A,B against saved A,C keeps A and replaces C with a new
                            // B.
                            if (c >= stagep.conditions.Count)
                            {
                                convp = new ConditionProgress();
                                stagep.conditions.Add(convp);
                            }
                            else if (stagep.conditions[c] == null || stagep.conditions[c].id != quests.conditions[c].id)
                            {
                                stagep.conditions[c] = convp = new ConditionProgress();
                            }

                            if (convp != null)
                            {
                                convp.id = quests.conditions[c].id;
                            }
                        }

                        // Saved conditions beyond the definition's count are dropped.
                        if (c < stagep.conditions.Count)
                        {
                            stagep.conditions.RemoveRange(c, stagep.conditions.Count - c);
                        }
                    }
                }

                // Extra saved stages are dropped as well, so the stage count matches the
                // definition.
                if (s < questp.stages.Count)
                {
                    questp.stages.RemoveRange(s, questp.stages.Count - s);
                }
            }
        }

        /// <summary>
        /// Draws a quest for slot i and writes it, or null, into the list. Once and First quests
        /// are recorded in questRegister under their parametrized id, so AvailableQuests never
        /// offers that same parametrization again. Returns the definition, or null when nothing
        /// could be drawn.
        /// </summary>
        private static Quest FillQuestSlot(PlayerProfileData profile, Lanes.MetaContentParser content, Random random, int i, bool giveFirst)
        {
            Quest quest;
            profile.quests[i] = CreateQuestForSlot(content, i, random, profile, out quest, giveFirst);
            if (profile.quests[i] != null)
            {
                string parametrizedId = quest.ParametrizedId(profile.quests[i].parameters);
                if (quest.obtain == Quest.Obtain.Once || quest.obtain == Quest.Obtain.First)
                {
                    if (!profile.questRegister.Contains(parametrizedId))
                    {
                        profile.questRegister.Add(parametrizedId);
                    }
                }
            }

            return quest;
        }

        /// <summary>
        /// Like Fill, but First quests are allowed in the draw; afterwards the first stage of slot
        /// 0 is marked completed so it can be claimed at once. Slot 0 must hold a quest with at
        /// least one stage.
        /// </summary>
        public static void FillFirstTime(PlayerProfileData profile, Lanes.MetaContentParser content)
        {
            Fill(profile, content, true);

            profile.quests[0].stages[0].completed = true;
        }

        /// <summary>
        /// Only active slots can be passed: the slot must be unlocked and stamped, its timePass
        /// must not be negative, and at least timePass hours must have gone by since the stamp.
        /// Example: timePass 2 with a stamp three hours old gives true, and a timePass of -1 always
        /// gives false.
        /// </summary>
        public static bool CanPass(PlayerProfileData profile, Lanes.MetaContentParser content, int index, DateTime now)
        {
            int NUM_QUESTS = content.Globals.GetInt("NUM_QUESTS");
            if (index < NUM_QUESTS)
            {
                QuestProgress p = profile.quests[index];
                Quest q = content.quests[p.id];
                return !p.locked && q.timePass >= 0f && !string.IsNullOrEmpty(p.timestamp) && (now - StringDate.DateTime(p.timestamp)).TotalHours >= q.timePass;
            }

            return false;
        }

        /// <summary>
        /// True for an active slot that has been claimed, meaning locked and stamped, once timeNext
        /// hours have passed since that stamp. Example: timeNext 4 and a claim five hours ago gives
        /// true.
        /// </summary>
        public static bool CanGetNext(PlayerProfileData profile, Lanes.MetaContentParser content, int index, DateTime now)
        {
            int NUM_QUESTS = content.Globals.GetInt("NUM_QUESTS");
            if (index < NUM_QUESTS)
            {
                QuestProgress p = profile.quests[index];
                return p.locked && !string.IsNullOrEmpty(p.timestamp) && (now - StringDate.DateTime(p.timestamp)).TotalHours >= content.quests[p.id].timeNext;
            }

            return false;
        }

        /// <summary>
        /// A slot counts as completed while it is locked and still waiting out timeNext; CanGetNext
        /// is false for queued indexes, so any locked queued slot counts as completed too.
        /// </summary>
        public static bool Completed(PlayerProfileData profile, Lanes.MetaContentParser content, int index, DateTime now)
        {
            return profile.quests[index].locked && !CanGetNext(profile, content, index, now);
        }

        /// <summary>
        /// Both GetNext and Pass end in RemoveMission, and neither overload checks CanGetNext or
        /// CanPass first, so the caller must do that.
        /// </summary>
        public static void GetNext(PlayerProfileData profile, Lanes.MetaContentParser content, int index)
        {
            GetNext(profile, content, index, Now());
        }

        public static void GetNext(PlayerProfileData profile, Lanes.MetaContentParser content, int index, string now)
        {
            RemoveMission(profile, content, index, now);
        }

        public static void Pass(PlayerProfileData profile, Lanes.MetaContentParser content, int index)
        {
            Pass(profile, content, index, Now());
        }

        public static void Pass(PlayerProfileData profile, Lanes.MetaContentParser content, int index, string now)
        {
            RemoveMission(profile, content, index, now);
        }

        /// <summary>
        /// Replaces the quest in active slot index. It first tries the quest named by the current
        /// quest's chain, if that quest exists and cannot already be completed from the profile's
        /// upgrade state; otherwise the queued quest at index plus NUM_QUESTS moves down. Fill then
        /// refills whatever is empty and stamps the active slot if it needs it.
        /// </summary>
        private static void RemoveMission(PlayerProfileData profile, Lanes.MetaContentParser content, int index, string now)
        {
            // Move next to this slot
            int NUM_QUESTS = content.Globals.GetInt("NUM_QUESTS");

            bool hasChainedMissions = false;

            string idMission = profile.quests[index].id;
            if (content.quests.ContainsKey(idMission))
            {
                // The chain id is read from the instantiated quest, so it can depend on the slot's
                // parameters.
                Quest currentQuest = content.quests[idMission].Instantiate(content, profile, profile.quests[index].parameters);
                string nextId = currentQuest.chain;
                if (!string.IsNullOrEmpty(nextId) && content.quests.ContainsKey(nextId))
                {
                    Quest nextQuest = content.quests[nextId];
                    // The chained quest draws its parameters from its own new Random.
                    QuestProgress nextQuestProgress = CreateQuest(nextQuest, content, profile, new Random());

                    // Check if there's possible conditions to complete things for the next quest with the current profile progress.
                    if (!CanComplete(content, profile, nextQuest, nextQuestProgress))
                    {
                        hasChainedMissions = true;

                        // Go with new chain mission
                        profile.quests[index] = nextQuestProgress;

                        string nextParametrizedId = nextQuest.ParametrizedId(nextQuestProgress.parameters);
                        if (nextQuest.obtain == Quest.Obtain.Once || nextQuest.obtain == Quest.Obtain.First)
                        {
                            if (!profile.questRegister.Contains(nextParametrizedId))
                            {
                                profile.questRegister.Add(nextParametrizedId);
                            }
                        }
                    }
                }
            }

            if (!hasChainedMissions)
            {
                // Promotion: the queued quest moves down, unlocked and stamped with now, and the
                // queued slot becomes null so Fill draws a fresh queued quest. If the queued slot
                // was already empty, the active slot becomes null and Fill draws for it as well.
                profile.quests[index] = profile.quests[index + NUM_QUESTS];
                if (profile.quests[index] != null)
                {
                    profile.quests[index].locked = false;
                    profile.quests[index].timestamp = now;
                }
                profile.quests[index + NUM_QUESTS] = null;
            }

            // Fill runs ValidateProfileQuests, which also replays upgrade triggers for any new
            // quests.
            Fill(profile, content, false);
        }

        /// <summary>
        /// A slot can be claimed when it is active, stamped and unlocked and has at least one
        /// completed stage; later stages need not be done. Example: a quest with three stages and
        /// only the first completed can be claimed.
        /// </summary>
        public static bool CanClaim(PlayerProfileData profile, Lanes.MetaContentParser content, int index)
        {
            int NUM_QUESTS = content.Globals.GetInt("NUM_QUESTS");
            if (index >= NUM_QUESTS)
            {
                return false;
            }

            QuestProgress qp = profile.quests[index];
            if (string.IsNullOrEmpty(qp.timestamp))
            {
                return false;
            }

            if (qp.locked)
            {
                return false;
            }

            foreach (QuestStage stage in qp.stages)
            {
                if (stage.completed)
                {
                    return true;
                }
            }

            return false;
        }

        public static void Claim(PlayerProfileData profile, Lanes.MetaContentParser content, int index)
        {
            Claim(profile, content, index, Now());
        }


        /// <summary>
        /// Rewards each completed stage that still exists in content and whose reward names a known
        /// bundle. Then it locks and stamps the slot, which starts the timeNext wait checked by
        /// CanGetNext. OnTrigger skips locked slots, so any remaining stages stop progressing.
        /// </summary>
        public static void Claim(PlayerProfileData profile, Lanes.MetaContentParser content, int index, string now)
        {
            if (!CanClaim(profile, content, index))
            {
                return;
            }

            QuestProgress qp = profile.quests[index];
            for (int s = 0; s < qp.stages.Count; s++)
            {
                if (qp.stages[s].completed)
                {
                    Quest originalQuest = content.quests[qp.id];
                    if (originalQuest.stages.Count > s && content.bundles.ContainsKey(originalQuest.stages[s].reward))
                    {
                        Model.Profile.Reward(content.bundles[originalQuest.stages[s].reward], profile, content);
                    }
                }
            }

            qp.locked = true;
            qp.timestamp = now;
        }

        /// <summary>
        /// Feeds one event to every unlocked quest. Within a quest, all incomplete stages progress
        /// together rather than in order, each condition updated through UpdateCondition, and a
        /// stage is marked completed and tracked as soon as all its conditions meet their targets.
        /// Completed stages are never evaluated again.
        /// </summary>
        public static void OnTrigger(Common.EGameMode gameMode, PlayerProfileData profile, Lanes.MetaContentParser content, TriggerContext context)
        {
            foreach (QuestProgress q in profile.quests)
            {
                if (q == null || q.locked)
                {
                    continue;
                }

                int s = 0;
                foreach (QuestStage stage in q.stages)
                {
                    if (stage.completed)
                    {
                        continue;
                    }

                    foreach (ConditionProgress cp in stage.conditions)
                    {
                        // value is passed by ref so UpdateCondition can add to it or overwrite it
                        // in place.
                        UpdateCondition(gameMode, content, profile, q.parameters, context, cp.id, ref cp.value, cp.results);
                    }

                    if (StageCompleted(stage, content, profile, q.parameters))
                    {
                        stage.completed = true;
                        TrackCompleteStage(profile, q, s);
                    }

                    ++s;
                }
            }
        }

        #region Update condition

        /// <summary>
        /// Validate the received context, updating the progress.
        /// </summary>
        /// <param name="gameMode">The current gameMode</param>
        /// <param name="content">The metacontent of the quests to use</param>
        /// <param name="profile">The profile data of the user</param>
        /// <param name="context">The context of the action to validate</param>
        /// <param name="conditionId">Identifier related with the validated condition</param>
        /// <param name="progressValue">Value passed for reference to the progress of this condition to update after calling this method </param>
        /// <param name="progressRecord">In case this list is not null, each evaluation is also added to this record</param>
        internal static void UpdateCondition(Common.EGameMode gameMode, Lanes.MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters, TriggerContext context, string conditionId, ref int progressValue, List<int> progressRecord = null)
        {
            if (content.conditions.Keys.Contains(conditionId))
            {
                // The condition is instantiated with the quest's parameters before any check, so
                // its trigger, modes and expression may depend on them. Condition ids missing from
                // content are ignored.
                Condition cond = content.conditions[conditionId].Instantiate(content, profile, parameters);

                // EGameMode.None lets every condition through; any other mode needs at least one
                // flag in common with the condition's modes.
                if (gameMode != EGameMode.None && !gameMode.HasAnyFlag(cond.modes))
                {
                    // the condition doesn't care about the current game mode, skip it.
                    return;
                }

                // Only an exact trigger match counts; the branches below are tried in order and
                // the first whose test holds is applied.
                if (cond.trigger == context.trigger)
                {
                    // Any trigger containing the substring team counts one success or one miss per
                    // event and records both, so result lists keep failures for eval_last windows.
                    if (cond.trigger.Contains("team"))
                    {
                        int c = context.Satisfies(cond, content, profile, parameters) ? 1 : 0;
                        if (progressRecord != null) { progressRecord.Add(c); }
                        progressValue += c;
                    }
                    else if (cond.trigger == "friend")
                    {
                        // friend sets progress to the event's value instead of adding to it,
                        // without checking Satisfies.
                        progressValue = context.value;
                    }
                    else if ((cond.trigger == "upgrade" || cond.trigger == "upgrade_level" || 
                        cond.trigger == "upgrade_auto" || cond.trigger == "upgrade_power") && 
                        context.Satisfies(cond, content, profile, parameters))
                    {
                        // Upgrade triggers also overwrite progress with the absolute level, but
                        // only when Satisfies holds. A failed upgrade check falls through to the
                        // last branch, which fails the same check and changes nothing.
                        progressValue = context.value;
                    }
                    else if (cond.trigger == "gift" || cond.trigger == "battle_end")
                    {
                        // gift and battle_end add an evaluated amount: 1 when the condition has no
                        // contextExpression, otherwise the expression's result truncated toward
                        // zero, so 2.9 adds 2 and -0.5 adds 0.
                        double evaluation = string.IsNullOrEmpty(cond.contextExpression) ? 1.0f : context.EvalExpression(cond.contextExpression);
                        int v = (int)evaluation;
                        if (progressRecord != null) { progressRecord.Add(v); }
                        progressValue += v;
                    }
                    else if (context.Satisfies(cond, content, profile, parameters))
                    {
                        // Every other trigger adds and records the event's value when Satisfies
                        // holds; a failure records nothing.
                        if (progressRecord != null) { progressRecord.Add(context.value); }
                        progressValue += context.value;
                    }

                    if (progressRecord != null)
                    {
                        progressRecord = progressRecord.Skip(Math.Max(0, progressRecord.Count - 10)).ToList();
                    }
                }
            }
        }

        #endregion


        /// <summary>
        /// Sends a timed tracking event for a completed stage, looking up the quest in the global
        /// Lanes.Content rather than in a passed parser. The callback gets the server time and
        /// reports the mission id, the player level, goal index i and the seconds left of the
        /// quest's timeNext wait as worked out by GetRemainingTime.
        /// </summary>
        private static void TrackCompleteStage(PlayerProfileData profile, QuestProgress q, int i)
        {
            Quest quest = (Lanes.Content.Quests.Keys.Contains(q.id)) ? Lanes.Content.Quests[q.id] : null;
            if (quest != null)
            {
                TrackingClient.trackTimedCustomEvent("achieve_mission_goal", serverTime =>
                {
                    TimeSpan remainingTime = InGame.Utils.Utils.GetRemainingTime(quest.timeNext, q.timestamp, serverTime);

                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data.Add("mission_id", q.id);
                    data.Add("user_level", Profile.GetLevel(profile, Lanes.Content.Parser).ToString());
                    data.Add("goal_id", i.ToString());
                    data.Add("mission_timer", ((int)remainingTime.TotalSeconds).ToString());

                    return data;
                });
            }
        }

        /// <summary>
        /// With eval_last 0 the score is the running value. Otherwise it walks back from the newest
        /// result over at most eval_last results and sums only the leading run that passes
        /// takeWhile. Example: results 1,0,1,1 with eval_last 3 are read as 1,1,0; the default test
        /// stops at the 0, so the score is 2.
        /// </summary>
        public static int GetQuestScore(int eval_last, ConditionProgress p, Func<int, bool> takeWhile)
        {
            return (eval_last != 0) ? p.results.AsEnumerable().Reverse().Take(Math.Min(eval_last, p.results.Count)).TakeWhile(takeWhile).Sum() : p.value;
        }

        public static int GetQuestScore(int eval_last, ConditionProgress p)
        {
            // The default test counts the current streak of non-zero results.
            return GetQuestScore(eval_last, p, n => n != 0);
        }

        /// <summary>
        /// A stage is complete when each of its conditions is; a stage with no conditions is
        /// complete at once.
        /// </summary>
        private static bool StageCompleted(QuestStage stage, Lanes.MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters)
        {
            for (int i = 0; i < stage.conditions.Count; i++)
            {
                ConditionProgress condition = stage.conditions[i];
                if (!ConditionComplete(condition, content, profile, parameters))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Ids missing from content count as complete. With eval_last 0 the accumulated value must
        /// reach repeat; otherwise the sum of the last eval_last results must reach it, zeros
        /// included, unlike GetQuestScore. Example: results 1,0,1,1 with eval_last 3 and repeat 2
        /// give 0+1+1 = 2, so the condition is complete.
        /// </summary>
        private static bool ConditionComplete(ConditionProgress condition, Lanes.MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters)
        {
            Condition original = content.conditions.Keys.Contains(condition.id) ? content.conditions[condition.id] : null;
            if (original != null)
            {
                original = original.Instantiate(content, profile, parameters);

                int eval_last = original.eval_last;
                int repeat = original.repeat;

                if (original.eval_last == 0)
                {
                    return condition.value >= repeat;
                }
                else
                {
                    int sum = condition.results.Skip(Math.Max(0, condition.results.Count - eval_last)).Sum();
                    return sum >= repeat;
                }
            }

            return true;
        }

        #region Campaign filter

        /// <summary>
        /// Turns the words Tower and Minion in a name rule into 999, then applies the operator
        /// rewrite of FilterModRule.
        /// </summary>
        private static string FilterModRuleName(string s)
        {
            s = s.Replace("Tower", "999");
            s = s.Replace("Minion", "999");

            return FilterModRule(s);
        }


        /// <summary>
        /// Spaces are removed first. Any comparison of Tower, Minion or None against a number
        /// becomes 1, and these run before the bare words become 999 so the word is still there to
        /// match. Dps, Tank and Support are each wrapped as (X $min 3) before the operator rewrite.
        /// Example: Tower&gt;=2 becomes 1.
        /// </summary>
        private static string FilterModRuleCategory(string s)
        {
            s = TextUtils.RemoveChars(s, new char[] { ' ' });

            s = System.Text.RegularExpressions.Regex.Replace(s, "Tower[<=>]+[0-9]+", "1");
            s = s.Replace("Tower", "999");

            s = System.Text.RegularExpressions.Regex.Replace(s, "Minion[<=>]+[0-9]+", "1");
            s = s.Replace("Minion", "999");

            s = System.Text.RegularExpressions.Regex.Replace(s, "None[<=>]+[0-9]+", "1");
            s = s.Replace("None", "999");

            s = s.Replace("Dps", "(Dps $min 3)");
            s = s.Replace("Tank", "(Tank $min 3)");
            s = s.Replace("Support", "(Support $min 3)");

            return FilterModRule(s);
        }

        /// <summary>
        /// Strips spaces and rewrites comparison operators through placeholders so a later
        /// replacement cannot split an earlier one; &gt;= is matched before &gt;, &lt;= before
        /// &lt;, and != before =. The mapping is &gt;= to &gt;=, &gt; to &gt;, &lt;= to &gt;, &lt;
        /// to &gt;=, and both = and != to &gt;=, and every minus sign becomes plus. Example:
        /// level&lt;=5 becomes level&gt;5 and level=3 becomes level&gt;=3.
        /// </summary>
        private static string FilterModRule(string s)
        {
            s = InGame.Utils.TextUtils.RemoveChars(s, new char[] { ' ' });

            return s.Replace(">=", "{GE}")
                .Replace(">", "{GT}")
                .Replace("<=", "{LE}")
                .Replace("<", "{LT}")
                .Replace("!=", "{NE}")
                .Replace("=", "{EQ}")
                .Replace("{GE}", ">=")
                .Replace("{GT}", ">")
                .Replace("{LE}", ">")
                .Replace("{LT}", ">=")
                .Replace("{EQ}", ">=")
                .Replace("{NE}", ">=")
                .Replace("-", "+");
        }

        #endregion

        /// <summary>
        /// Picks a random candidate for slot, preferring First quests while any remain, and keeps
        /// drawing until one passes FilterQuest; each candidate tried is removed from the list it
        /// came from. Once all is empty it logs an error and returns null with quest set to null.
        /// </summary>
        private static QuestProgress CreateQuestForSlot(Lanes.MetaContentParser content, int slot, Random random, PlayerProfileData profile, out Quest quest, bool giveFirst = false)
        {
            IEnumerable<KeyValuePair<Quest, QuestProgress>> available = AvailableQuests(content, slot, random, profile, giveFirst);
            List<KeyValuePair<Quest, QuestProgress>> all = available.ToList();
            // available is a deferred query, so enumerating it again here recreates every
            // candidate with new random parameters. firstQuests therefore holds separate objects,
            // and taking one from it does not shrink all.
            List<KeyValuePair<Quest, QuestProgress>> firstQuests = available.Where(q => q.Key.obtain == Quest.Obtain.First).ToList();
            List<TriggerContext.Unit> units = TriggerContext.UnitsFromProfile(profile, content, TriggerContext.Team.Player, false);
            QuestProgress qp = null;
            do
            {
                if (all.Count == 0)
                {
                    Common.Logger.LogError("No missions available");
                    quest = null;
                    return null;
                }

                List<KeyValuePair<Quest, QuestProgress>> filteredAvailable = firstQuests.Count > 0 ? firstQuests : all;

                // Next() is never negative, so the remainder is a valid index from 0 to Count
                // minus 1.
                int rindex = random.Next() % filteredAvailable.Count;
                KeyValuePair<Quest, QuestProgress> kv = filteredAvailable.ElementAt(rindex);
                quest = kv.Key;
                filteredAvailable.RemoveAt(rindex);

                // The progress built during selection, parameters included, becomes the quest
                // placed in the slot.
                qp = FilterQuest(quest, content, units, profile, kv.Value.parameters) ? kv.Value : null;

            } while (qp == null);

            return qp;
        }

        /// <summary>
        /// Candidates are content quests whose slot equals slot modulo NUM_QUESTS (negative slots
        /// excluded), whose id differs from the quest in the paired slot, that are not Never, and
        /// that are First only when giveFirst is set. Example with NUM_QUESTS 3: slot 4 takes
        /// slot-1 quests that differ from quests[1]. Each gets fresh progress, and those whose
        /// parameters failed, that CanComplete already, or whose Once or First parametrized id is
        /// in questRegister are dropped. The list must hold the paired index.
        /// </summary>
        public static IEnumerable<KeyValuePair<Quest, QuestProgress>> AvailableQuests(Lanes.MetaContentParser content, int slot, Random random, PlayerProfileData profile, bool giveFirst = false)
        {
            int NUM_QUESTS = content.Globals.GetInt("NUM_QUESTS");

            return content.quests.Values
                .Where(q => q.slot == slot % NUM_QUESTS && q.slot >= 0 &&
                    (((slot >= NUM_QUESTS) ? (profile.quests[slot - NUM_QUESTS] == null || q.id != profile.quests[slot - NUM_QUESTS].id) :
                        (profile.quests[slot + NUM_QUESTS] == null || q.id != profile.quests[slot + NUM_QUESTS].id)) && q.obtain != Quest.Obtain.Never && (q.obtain != Quest.Obtain.First || giveFirst == true))
                        ).Select(q => new KeyValuePair<Quest, QuestProgress>(q, CreateQuest(q, content, profile, random)))
                        .Where(kv => kv.Value != null && !CanComplete(content, profile, kv.Key, kv.Value) &&
                            !((kv.Key.obtain == Quest.Obtain.Once || kv.Key.obtain == Quest.Obtain.First) && profile.questRegister.Contains(kv.Key.ParametrizedId(kv.Value.parameters))));
        }

        /// <summary>
        /// Tests whether a candidate would finish at once from the current upgrade state. The
        /// profile's quests are swapped for a copy of the candidate alone and its achievements for
        /// an empty list, EvaluateCurrentState replays upgrade triggers, and then the real lists
        /// are put back. Only upgrade-type conditions can progress this way, and a quest with no
        /// stages counts as completable.
        /// </summary>
        public static bool CanComplete(Lanes.MetaContentParser metacontent, PlayerProfileData profile, Quest quest, QuestProgress questProgress)
        {
            List<QuestProgress> missions = profile.quests;
            List<ServiceMessages.Achievement> achievements = profile.achievements;
            profile.quests = new List<QuestProgress> { questProgress.Copy() };
            // An empty list, so Achievements.OnTrigger during the replay works on a throwaway list
            // rather than the real one.
            profile.achievements = new List<ServiceMessages.Achievement>();
            EvaluateCurrentState(profile, metacontent);
            bool can = !profile.quests.SelectMany(q => q.stages).Where(s => !s.completed).Any();
            profile.quests = missions;
            profile.achievements = achievements;

            return can;
        }

        /// <summary>
        /// Checks that the player's units can meet every Player-team unit filter the quest refers
        /// to: the quest's own filter plus each condition's with and without filters, duplicates
        /// merged. Each filter field is first rewritten by the FilterModRule functions above, and
        /// the first failing filter ends the check. Empty or unknown ids and filters for other
        /// teams are ignored, so a quest without filters passes.
        /// </summary>
        private static bool FilterQuest(Quest quest, Lanes.MetaContentParser content, List<TriggerContext.Unit> units, PlayerProfileData profile, List<QuestParameter> parameters)
        {
            TriggerContext.FilterMods mods = new TriggerContext.FilterMods();
            mods.team = new TriggerContext.FilterMod(FilterModRule);
            mods.category = new TriggerContext.FilterMod(FilterModRuleCategory);
            mods.token = new TriggerContext.FilterMod(FilterModRule);
            mods.element = new TriggerContext.FilterMod(FilterModRule);
            mods.name = new TriggerContext.FilterMod(FilterModRuleName);
            mods.level = new TriggerContext.FilterMod(FilterModRule);
            mods.auto_level = new TriggerContext.FilterMod(FilterModRule);
            mods.power_level = new TriggerContext.FilterMod(FilterModRule);

            bool included = true;
            foreach (string filterId in (new string[] { quest.filter }).Union(quest.stages.SelectMany(s => s.conditions.Select(c => c.with).Union(s.conditions.Select(c => c.without)))))
            {
                if (!string.IsNullOrEmpty(filterId) && content.unitFilters.Keys.Contains(filterId))
                {
                    UnitFilter filter = content.unitFilters[filterId];
                    if (filter.by_team == "Player")
                    {
                        included &= TriggerContext.FilterMatch(filter, content, profile, parameters, units, mods);
                        if (!included)
                        {
                            break;
                        }
                    }
                }
            }

            return included;
        }

        /// <summary>
        /// Lookup by id; an unknown id and a failed parameter both give null.
        /// </summary>
        public static QuestProgress CreateQuest(Lanes.MetaContentParser metaContent, string id, PlayerProfileData profile, Random random)
        {
            Quest quest = metaContent.quests.Keys.Contains(id) ? metaContent.quests[id] : null;
            if (quest != null)
            {
                return CreateQuest(quest, metaContent, profile, random);
            }
            return null;
        }

        /// <summary>
        /// Builds fresh progress that mirrors the definition: one stage per content stage and one
        /// zeroed condition progress per condition, with the ids copied. Parameters are generated
        /// for each declared type, and if any comes back null the whole quest is rejected with
        /// null.
        /// </summary>
        private static QuestProgress CreateQuest(Quest quest, Lanes.MetaContentParser metaContent, PlayerProfileData profile, Random random)
        {
            QuestProgress p = new QuestProgress();
            p.id = quest.id;

            foreach (Quest.Stage q in quest.stages)
            {
                QuestStage s = new QuestStage();
                foreach (Condition c in q.conditions)
                {
                    ConditionProgress cp = new ConditionProgress();
                    cp.id = c.id;
                    s.conditions.Add(cp);
                }

                p.stages.Add(s);
            }

            p.parameters = quest.parameters.Select(type => QuestParameters.Create(type, metaContent, profile, random)).ToList();
            return p.parameters.Any(x => x == null) ? null : p;
        }

        public static string Now()
        {
            // The current UTC time in the StringDate format used for every stored timestamp.
            return StringDate.String(DateTime.UtcNow);
        }

        /// <summary>
        /// Prices the seconds left of the slot's timeNext wait since its stamp, using Economy.Cost
        /// with the quest multiplier and exponent globals. Example: timeNext 4 hours with a stamp 1
        /// hour old leaves 10800 seconds.
        /// </summary>
        public static int CostToGetNext(Lanes.MetaContentParser content, int slot, PlayerProfileData profile, DateTime now)
        {
            QuestProgress quest = profile.quests[slot];
            DateTime date = StringDate.DateTime(quest.timestamp);
            TimeSpan passed = now - date;
            // The remaining time goes negative once the wait is over, and the cast drops any
            // fraction of a second.
            double remaining = (TimeSpan.FromHours(content.quests[quest.id].timeNext) - passed).TotalSeconds;
            return Economy.Cost((int)remaining, content.Globals.GetFloat("TIME_COST_QUEST_MULTIPLIER"), content.Globals.GetFloat("TIME_COST_QUEST_EXPONENT"));
        }

        public static void PayToGetNext(Lanes.MetaContentParser content, int slot, PlayerProfileData profile, DateTime now)
        {
            QuestProgress quest = profile.quests[slot];

            // Obtener el coste a partir del tiempo restante:
            // tRemain = tTotal - tPassed
            // tTotal = timeNext del quest
            // tPassed = tActual - timeStamp
            int cost = CostToGetNext(content, slot, profile, now);

            // Does nothing when the player has too few gems or the quest id is unknown.
            if (profile.gems >= cost && content.quests.Keys.Contains(quest.id))
            {
                float timeNext = content.quests[quest.id].timeNext;
                // The stamp is moved back by exactly timeNext hours, so CanGetNext sees an elapsed
                // time equal to timeNext and returns true at once. Example: timeNext 4 puts the
                // stamp at now minus 4 hours.
                DateTime newStamp = now.AddHours(-timeNext);
                quest.locked = true;
                quest.timestamp = StringDate.String(newStamp);
                profile.gems -= cost;
            }
        }

        internal static void MarkAsSeenNextReady(PlayerProfileData profile, int slot, bool seen)
        {
            // Stores the flag as given; the slot must hold a quest.
            profile.quests[slot].seenNextReady = seen;
        }

        /// <summary>
        /// String identifiers that pair with this class's operations: Claim, MarkAsSeenNextReady,
        /// Pass, GetNext, PayToGetNext and Now.
        /// </summary>
        public const string CLAIM = "QuestsClaim";
        public const string MARK_SEEN_NEXT_READY = "QuestsMarkSeenNextReady";
        public const string PASS = "QuestsPass";
        public const string GET_NEXT = "QuestsGetNext";
        public const string PAY_TO_GET_NEXT = "QuestsPayToGetNext";
        public const string NOW = "QuestsNow";
    }
}
