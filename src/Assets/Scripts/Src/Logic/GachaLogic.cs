/*
 * Holds the server-style shop and loot-box ("gacha") rules, all as static methods that change a
 * PlayerProfileData in place. Purchase validates a shop item's time window or free-box timer,
 * charges gems, and queues a gacha entry; for guaranteed boxes AddItem records the current box and
 * then rerolls the profile's offered box through changeGuaranteedBox. OnGachaThrow later consumes
 * queued entries from the front, rolling either a normal box (weighted random slots plus hero
 * unlocks driven by a throw counter) or a guaranteed box (a fixed main token, distinct minor
 * tokens and materials), and applies every resulting bundle to the profile. Randomness comes from
 * the System.Random passed in, except guaranteed-box rerolls, which create their own.
 */
using Common;
using Lanes;
using ServiceMessages;
using Token = ServiceMessages.Token;
using System;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;

namespace Model
{
    public class Gacha
    {
        /// <summary>
        /// Message names for the gacha requests and answers.
        /// </summary>
        public const string THROW = "GachaThrow";
        public const string ANSWER = "GachaAnswer";
        public const string PURCHASE = "GachaPurchase";
        public const string PURCHASE_ANSWER = "GachaPurchaseAnswer";
        public const string GUARANTEED = "GachaGuaranteed";
        public const string GUARANTEED_ANSWER = "GachaGuaranteedAnswer";

        /// <summary>
        /// Opens up to numThrows queued gachas, always from index 0, stopping early when the queue
        /// runs out; each opened entry is removed even if it yielded nothing. Rewards are applied
        /// to the profile and also collected in the answer in the same order.
        /// </summary>
        public static ServiceMessages.GachaAnswer OnGachaThrow( int numThrows, MetaContentParser content, PlayerProfileData playerProfile, System.Random random )
        {
            var answer = new ServiceMessages.GachaAnswer();

            for ( int i = 0 ; i < numThrows ; ++i )
            {
                if ( playerProfile.gachas.Count <= 0 ) 
                {
                    break;
                }

                List<Bundle> bundles;
                if ( playerProfile.gachas[0].type == "Guaranteed" )
                {
                    bundles = OpenGuaranteedBox(playerProfile, content, random);
                }
                else
                {
                    bundles = OpenBox( playerProfile, content, random );
                }

                // Removed only after opening, because both open methods read the type and ids from
                // gachas[0].
                playerProfile.gachas.RemoveAt( 0 );

                foreach ( var bundle in bundles )
                {
                    // give all rewards
                    Profile.Reward( bundle, playerProfile, content );
                    answer.rewards.Add( bundle );
                }
            }

            return answer;
        }

        /// <summary>
        /// The box definition is looked up by the queued entry's type string; each slot gives
        /// exactly one bundle before merging.
        /// </summary>
        private static List<Bundle> OpenBox( PlayerProfileData profile, MetaContentParser content, System.Random random )
        {
            var box = content.boxes[profile.gachas[0].type.ToString()];
            var result = new List<Bundle>();

            foreach ( var slot in box.slots )
            {
                result.Add( OpenSlot( slot, random, profile, content ) );
            }

            result = Bundle.Pack( result ).Unpack(); //pack duplicated materials in one material quantity

            // The throw counter grows by the box's unlock value before NextUnlock reads it, so
            // this box can already reach a new unlock threshold.
            profile.gacha_unlocker_throws += box.unlock;

            var unlock = NextUnlock( profile, content );
            if ( unlock != null )
            {
                // A hero unlock, when due, is placed first in the result.
                result.Insert( 0, unlock );
            }

            return result;
        }

        /// <summary>
        /// An unknown box id gives an empty list; the caller still removes the queued entry.
        /// </summary>
        private static List<Bundle> OpenGuaranteedBox( PlayerProfileData profile, MetaContentParser metacontent, System.Random random )
        {
            var result = new List<Bundle>();
            Bundle bundle = null;
            List<string> excluded_tokens = new List<string>();

            int box_id = profile.gachas[0].guaranteed_id;
            int box_tier = profile.gachas[0].guaranteed_tier;

            if ( !metacontent.guaranteedboxes.ContainsKey( box_id.ToString() ) )
            {
                return new List<Bundle>();
            }

            var box = metacontent.guaranteedboxes[box_id.ToString()];

            // unlock token in all main pack
            result.Add( GuaranteedToken( random, box, box_tier ) );


            // Integer division splits the tier total across slots, e.g. tokens 100 over 3 slots
            // gives 33 per slot, so the remainder is dropped.
            int box_tokens = box.tiers[box_tier].tokens;
            int box_tokens_r = box.tiers[box_tier].tokens_r;
            int box_tokens_slots = box.tiers[box_tier].tokens_slots;
            //minor token packs
            for ( int i = 0 ; i < box_tokens_slots ; ++i )
            {
                //deny duplicate minor tokens
                excluded_tokens.Add( result.ElementAt( result.Count - 1 ).tokens.ElementAt( 0 ).id );

                //new token
                bundle = GuaranteedMinorToken( box_tokens / box_tokens_slots, box_tokens_r, random, profile, metacontent, excluded_tokens );
                // Stops adding minor tokens once no token is left that is both eligible and not
                // yet used.
                if ( bundle == null ) break;

                result.Add( bundle );
            }

            //material pack
            int box_materials = box.tiers[box_tier].materials;
            int box_materials_r = box.tiers[box_tier].materials_r;
            int box_materials_slots = box.tiers[box_tier].materials_slots;

            for ( int i = 0 ; i < box_materials_slots ; ++i )
            {
                bundle = GuaranteedMaterials( box_materials / box_materials_slots, box_materials_r, random, profile, metacontent );
                if ( bundle == null ) break;

                result.Add( bundle );
            }

            // Merges duplicate materials rolled by different slots into single quantities.
            result = Bundle.Pack( result ).Unpack(); //pack duplicated materials in one material quantity

            var unit = metacontent.unitsData.Values
                .Where( u => u.token_name == box.token )
                .FirstInOrder( u => u.order );

            // If the profile holds the box's own hero at level 0, it is unlocked and that unlock
            // goes first in the result.
            if ( unit != null && profile.units.Any( u => u.level < 1 && u.name == unit.id ) )
            {
                result.Insert( 0, new Bundle
                    {
                        heroUnlocks = new List<string>
                    {
                        unit.id,
                    },
                    } );
            }

            return result;
        }

        /// <summary>
        /// Returns a hero unlock or null. Locked tokens are those of profile units at level 0 that
        /// have a token. Unlock rows whose throws threshold has been reached are scanned in
        /// ascending threshold order; from each row the token at unlock_preset modulo the row's
        /// token count is taken, and the first one still locked wins. Example: counter 5, rows at
        /// 0, 3 and 8 thresholds, preset 4 and three tokens per row: index 1 of the 0 row, then of
        /// the 3 row, is tried; the 8 row is ignored.
        /// </summary>
        public static Bundle NextUnlock( PlayerProfileData profile, MetaContentParser content )
        {
            var locked =
                profile.units
                .Join(
                    content.unitsData.Values,
                    p => p.name,
                    c => c.id,
                    ( p, c ) => new
                    {
                        p,
                        c
                    } )
                .Where( a =>
                    !string.IsNullOrEmpty( a.c.token_name ) &&
                    a.p.level == 0 )
                .Select( a => a.c.token_name );

            var unlock_token =
                content.unlockOrder
                .Where( row => row.throws <= profile.gacha_unlocker_throws )
                .OrderBy( row => row.throws )
                .Select( row => row.tokens[profile.unlock_preset % row.tokens.Count] )
                .Where( token => locked.Contains( token ) )
                .FirstOrDefault();

            var unlock = content.unitsData.Values
                .Where( u => u.token_name == unlock_token )
                .FirstInOrder( u => u.order );

            return unlock == null ? null
                : new Bundle { heroUnlocks = new List<string> { unlock.id } };
        }

        /// <summary>
        /// Makes one weighted choice among gems, tokens and materials. The cursor falls in [0,
        /// total) and is tested in the order gems, tokens, materials: with gems_p 10, tokens_p 30
        /// and materials_p 60, a cursor of 25 gives tokens and 70 gives materials.
        /// </summary>
        public static Bundle OpenSlot( Box.Slot slot, System.Random random, PlayerProfileData profile, MetaContentParser content )
        {
            var result = new Bundle();
            float total = slot.gems_p + slot.materials_p + slot.tokens_p;
            double cursor = random.NextDouble() * ( double )total;

            if ( cursor < slot.gems_p )
            {
                // Random.Next excludes the upper bound, so this yields gems - r up to gems + r -
                // 1, or exactly gems when r is 0.
                result.gems += random.Next( slot.gems - slot.gems_r, slot.gems + slot.gems_r );
            }
            else if ( cursor < slot.gems_p + slot.tokens_p )
            {
                float commonTok_r = slot.commonTok_p + slot.rareTok_p + slot.epicTok_p;
                cursor = ( random.NextDouble() * ( double )commonTok_r );

                // Rarity uses the same cumulative-cursor scheme over the common, rare and epic
                // weights.
                Rarity rarity =
                    cursor < slot.commonTok_p ? Rarity.Common :
                    ( cursor < slot.commonTok_p + slot.rareTok_p ) ? Rarity.Rare :
                    Rarity.Epic;

                var query =
                    content.unitsData.Values
                        .Join(
                            profile.units.Where( unit => unit.level > 0 ), // only units already unlocked in the profile
                            u => u.id,
                            p => p.name,
                            ( u, p ) => u );

                var filtered = query.Where( u => u.rarity == rarity );

                // Falls back to unlocked common units when the profile owns none of the rolled
                // rarity; the divisor below still uses the rolled rarity.
                if ( !filtered.Any() )
                {
                    filtered = query.Where( u => u.rarity == Rarity.Common );
                }

                var token = new Token();
                token.id = filtered.ElementAtChecked( random.Next() ).token_name;
                // The raw amount is divided by a per-rarity worth from Globals, truncated and
                // floored at 1: 18 with a rare worth of 4 gives 4.
                float token_q = random.Next( slot.tokens - slot.tokens_r, slot.tokens + slot.tokens_r );
                switch ( rarity )
                {
                    case Rarity.Common:
                        token_q /= content.Globals.GetFloat( "TOKEN_WORTH_COMMON" );
                        break;
                    case Rarity.Rare:
                        token_q /= content.Globals.GetFloat( "TOKEN_WORTH_RARE" );
                        break;
                    case Rarity.Epic:
                        token_q /= content.Globals.GetFloat( "TOKEN_WORTH_EPIC" );
                        break;
                    default:
                        break;
                }
                token.quantity = Math.Max( 1, ( int )token_q );

                result.tokens.Add( token );
            }
            else
            {
                // Picks a random material definition by index in the content dictionary's
                // enumeration order, and its quantity is set on the result of Copy.
                var material =
                    ( content.materials.ElementAt( random.Next() % content.materials.Count ).Value ).Copy();

                material.quantity = random.Next( slot.materials - slot.materials_r, slot.materials + slot.materials_r );

                result.materials.Add( material );
            }
            return result;
        }


        /// <summary>
        /// The main token is always the box's own token, sized from the tier's guaranteed value
        /// plus or minus its range, with the upper bound excluded.
        /// </summary>
        private static Bundle GuaranteedToken( System.Random random, GuaranteedBox box, int box_tier )
        {
            var result = new Bundle();
            int box_guaranteed = box.tiers[box_tier].guaranteed;
            int box_guaranteed_r = box.tiers[box_tier].guaranteed_r;

            var token = new Token();
            token.id = box.token;
            token.quantity = random.Next( box_guaranteed - box_guaranteed_r, box_guaranteed + box_guaranteed_r );

            result.tokens.Add( token );

            return result;
        }

        /// <summary>
        /// Returns null when no candidate token remains. Candidates are the distinct, non-empty
        /// token names of the profile's unlocked units that are not yet excluded.
        /// </summary>
        private static Bundle GuaranteedMinorToken( int quantity, int range, System.Random random, PlayerProfileData profile, MetaContentParser content, List<string> excluded_tokens )
        {
            // get not excluded tokens
            var result = new Bundle();

            var unlockedUnits = profile.units.Where( u => u.level > 0 );

            // Once more tokens are excluded than there are unlocked units, locked units become
            // candidates too.
            if ( excluded_tokens.Count() > unlockedUnits.Count() )
            {
                unlockedUnits = profile.units;
            }

            var heroTokens = content.unitsData.Values
                .Where( u => unlockedUnits.Select( inner => inner.name ).Contains( u.id ) )
                .Select( u => u.token_name )
                .Except( excluded_tokens )
                .Distinct()
                .Where( t => !string.IsNullOrEmpty( t ) );

            if ( heroTokens.Count() == 0 )
            {
                return null;
            }

            var token = new Token();

            int index = random.Next() % heroTokens.Count();
            token.id = heroTokens.ElementAt( index );
            token.quantity = random.Next( quantity - range, quantity + range );

            result.tokens.Add( token );

            return result;
        }

        /// <summary>
        /// Same material pick as in OpenSlot, but the quantity comes from the guaranteed tier's
        /// per-slot share.
        /// </summary>
        private static Bundle GuaranteedMaterials( int quantity, int range, System.Random random, PlayerProfileData profile, MetaContentParser content )
        {
            var result = new Bundle();
            var material =
                    ( content.materials.ElementAt( random.Next() % content.materials.Count ).Value ).Copy();

            material.quantity = random.Next( quantity - range, quantity + range );

            result.materials.Add( material );

            return result;
        }

        /// <summary>
        /// Returns false when a timed offer is outside its window or a free box is still on
        /// cooldown. Gems are only deducted, and the item only queued, when the balance covers the
        /// cost.
        /// </summary>
        public static bool Purchase( string id, PlayerProfileData playerProfile, MetaContentParser content )
        {
            var box = content.shopItems[id];

            if ( box.type == ShopItem.Type.temporal_offer )
            {
                // MinValue means the offer has no end date.
                if ( box.end_date != DateTime.MinValue &&
                    box.end_date < DateTime.UtcNow )
                {
                    return false;
                }

                if ( box.start_date > DateTime.UtcNow )
                {
                    return false;
                }

                // A non-zero timer also closes the offer that many seconds after start_date, e.g.
                // start 10:00 with timer 3600 is rejected after 11:00.
                if ( box.timer != 0 )
                {
                    TimeSpan timer = new TimeSpan( 0, 0, box.timer );
                    if ( box.start_date + timer < DateTime.UtcNow )
                    {
                        return false;
                    }
                }
            }

            if ( box.type == ShopItem.Type.time )
            {
                if ( CanClaimFreeBox( playerProfile, box ) )
                {
                    // Stamping the claim time restarts the cooldown that CanClaimFreeBox checks.
                    playerProfile.last_free_gacha = DateTime.UtcNow;
                    AddItem( playerProfile, content, box );
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Guaranteed boxes cost whatever the player's currently offered box and tier cost;
                // every other item type uses its own fixed cost.
                int cost = box.type == ShopItem.Type.guaranteed ?
                    content.guaranteedboxes.Values.Where( u => u.id == playerProfile.guaranteed_box.id ).Select( u => u.tiers[playerProfile.guaranteed_box.tier] ).FirstOrDefault().cost : box.cost;

                if ( playerProfile.gems >= cost )
                {
                    playerProfile.gems -= cost;
                    AddItem( playerProfile, content, box );
                }
            }


            return true;
        }

        /// <summary>
        /// Queues one gacha whose type is the item's box id. For guaranteed items the current box
        /// id and tier are copied first, because changeGuaranteedBox then replaces them with a new
        /// offer.
        /// </summary>
        private static void AddItem( PlayerProfileData playerProfile, MetaContentParser content, ShopItem item )
        {
            ServiceMessages.Gacha gacha = new ServiceMessages.Gacha();
            gacha.type = item.box_id;

            if ( item.type == ShopItem.Type.guaranteed )
            {
                gacha.guaranteed_id = playerProfile.guaranteed_box.id;
                gacha.guaranteed_tier = playerProfile.guaranteed_box.tier;

                changeGuaranteedBox( playerProfile, content, false );
            }

            playerProfile.gachas.Add( gacha );
        }

        /// <summary>
        /// True once at least the item's timer, in seconds, has passed since the last free claim.
        /// </summary>
        private static bool CanClaimFreeBox( PlayerProfileData playerProfile, ShopItem item )
        {
            var timeFromLastFreeGacha = (DateTime.UtcNow - playerProfile.last_free_gacha).TotalSeconds;
            return timeFromLastFreeGacha >= item.timer;
        }

        /// <summary>
        /// With checkTimer set, the current offer is kept unless none exists yet (id 0) or it has
        /// expired. Otherwise it rolls a new active box id in 1..Count, different from the current
        /// one. When there is more than one tier it also rolls a tier different from the current
        /// one, and it picks a random image; the start time is set to now.
        /// </summary>
        public static bool changeGuaranteedBox( PlayerProfileData playerProfile, MetaContentParser content, bool checkTimer = true )
        {
            if ( checkTimer && playerProfile.guaranteed_box.id != 0 && !ExpiredGuaranteedBox( playerProfile, content ) )
            {
                return false;
            }

            var rand = new Random();
            // Box ids are treated as the consecutive numbers 1..Count, matching dictionary keys in
            // string form.
            int maxGuaranteedBoxId = content.guaranteedboxes.Count();
            // The tier count is read from the first box, so every box is treated as having that
            // many tiers.
            int maxTiers = content.guaranteedboxes.First().Value.tiers.Count();

            int rand_guaranteedbox_id = rand.Next( 1, maxGuaranteedBoxId + 1 );
            while ( rand_guaranteedbox_id == playerProfile.guaranteed_box.id || !content.guaranteedboxes[rand_guaranteedbox_id.ToString()].isActive )
            {
                rand_guaranteedbox_id = rand.Next( 1, maxGuaranteedBoxId + 1 );
            }

            int rand_guaranteedbox_tier = rand.Next( 0, maxTiers );
            while ( ( maxTiers > 1 && rand_guaranteedbox_tier == playerProfile.guaranteed_box.tier ) || rand_guaranteedbox_tier >= maxTiers ) // error if max
            {
                rand_guaranteedbox_tier = rand.Next( 0, maxTiers );
            }
            if ( rand_guaranteedbox_tier >= maxTiers )
            {
                Logger.LogError( "GURU MEDITATION -> Guaranteed Gacha error Random getting numTiers!!!." );
                rand_guaranteedbox_tier = 0;
            }

            int maxGachaImages = content.guaranteedboxes[rand_guaranteedbox_id.ToString()].images.Count;
            int rand_guaranteedbox_image = rand.Next( 0, maxGachaImages );
            while ( rand_guaranteedbox_image >= maxGachaImages )
            {
                rand_guaranteedbox_image = rand.Next( 0, maxGachaImages );
            }
            if ( rand_guaranteedbox_image >= maxGachaImages )
            {
                Logger.LogError( "GURU MEDITATION -> Guaranteed Gacha error Random getting numTiers!!!." );
                rand_guaranteedbox_image = 0;
            }

            playerProfile.guaranteed_box.id = rand_guaranteedbox_id;
            playerProfile.guaranteed_box.tier = rand_guaranteedbox_tier;
            playerProfile.guaranteed_box.image = rand_guaranteedbox_image;
            playerProfile.guaranteed_box.started = DateTime.UtcNow;

            return true;
        }

        /// <summary>
        /// Uses the timer of the first guaranteed shop item; the offer counts as expired once
        /// started plus that many seconds is in the past.
        /// </summary>
        private static bool ExpiredGuaranteedBox( PlayerProfileData playerProfile, MetaContentParser content )
        {
            var item = content.shopItems.Values.Where( u => u.type == ShopItem.Type.guaranteed ).Select( u => u.timer ).ElementAt( 0 );
            var started = playerProfile.guaranteed_box.started;
            TimeSpan timer = new TimeSpan( 0, 0, item );
            if ( started + timer < DateTime.UtcNow )
            {
                return true;
            }
            return false;
        }
    }
}
