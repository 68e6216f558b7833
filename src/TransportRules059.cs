/*
 * Static rules for transport: fare pricing, rounding a departure up to a service interval, a money
 * escrow (Reserve, then Settle or Refund), a point-to-segment clearance test and a single-track
 * block test. Every method rejects NaN or infinite input through Finite. The money methods write
 * no ref value when they return false, so false means nothing changed. Settle and Refund both
 * empty the escrow, which lets Reserve run again.
 */
using System;
using System.Collections.Generic;

namespace DorteRel.Reborn
{
    public static class TransportRules059
    {
        public static bool Finite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        public static int Fare(int distance, int kind, bool monetized)
        {
            if (!monetized || distance <= 0) return 0;
            // Kind 3 charges 0.09 per unit of distance, kind 10 charges 0.045 and any other kind
            // 0.03, and distance is capped at 4096. Example: distance 1 with another kind gives
            // ceil(1.03) = 2, so a paid trip costs at least 2. Distance 5000 with kind 3 gives
            // ceil(1 + 368.64) = 370.
            float rate = kind == 3 ? 0.09f : kind == 10 ? 0.045f : 0.03f;
            return Math.Max(1, (int)Math.Ceiling(1f + Math.Min(distance, 4096) * rate));
        }

        public static float Departure(float now, float minimumDwell, float interval)
        {
            // A non-finite now gives 0, while a bad dwell or a non-positive interval returns now
            // unchanged.
            if (!Finite(now)) return 0f;
            if (!Finite(minimumDwell) || !Finite(interval) || interval <= 0f) return now;
            // Rounds now plus dwell up to the next multiple of interval, working in double, and
            // treats a negative dwell as zero. Example: now 7, dwell 2, interval 5 gives ceil(9 /
            // 5) * 5 = 10.
            double value = Math.Ceiling(((double)now + Math.Max(0f, minimumDwell)) / interval) * interval;
            if (value > float.MaxValue) return float.MaxValue;
            if (value < float.MinValue) return float.MinValue;
            return (float)value;
        }

        public static bool Reserve(ref float balance, ref float escrow, float amount)
        {
            // Escrow must be exactly zero, so only one reservation is held at a time. A zero
            // amount succeeds and leaves escrow at 0.
            if (!Finite(balance) || !Finite(escrow) || !Finite(amount) || amount < 0f || escrow != 0f || balance < amount) return false;
            float nextBalance = balance - amount;
            if (!Finite(nextBalance)) return false;
            balance = nextBalance;
            escrow = amount;
            return true;
        }

        public static bool Settle(ref float escrow, ref float sellerBalance, ref float carrierBalance, float goodsPayment, float carriagePayment)
        {
            // The two payments must add up to the escrow within 0.001, so the whole escrow is paid
            // out and none is kept back.
            if (!Finite(escrow) || !Finite(sellerBalance) || !Finite(carrierBalance) || !Finite(goodsPayment) || !Finite(carriagePayment) || escrow < 0f || goodsPayment < 0f || carriagePayment < 0f || Math.Abs((double)escrow - goodsPayment - carriagePayment) > 0.001f) return false;
            float nextSeller = sellerBalance + goodsPayment;
            float nextCarrier = carrierBalance + carriagePayment;
            if (!Finite(nextSeller) || !Finite(nextCarrier)) return false;
            sellerBalance = nextSeller;
            carrierBalance = nextCarrier;
            escrow = 0f;
            return true;
        }

        public static bool Refund(ref float escrow, ref float balance)
        {
            // An escrow of 0 succeeds and changes nothing.
            if (!Finite(escrow) || !Finite(balance) || escrow < 0f) return false;
            float next = balance + escrow;
            if (!Finite(next)) return false;
            balance = next;
            escrow = 0f;
            return true;
        }

        public static bool SweptOverlap(float ax, float az, float bx, float bz, float ox, float oz, float clearance = 0.9f)
        {
            if (!Finite(ax) || !Finite(az) || !Finite(bx) || !Finite(bz) || !Finite(ox) || !Finite(oz) || !Finite(clearance) || clearance <= 0f) return false;
            double dx = (double)bx - ax, dz = (double)bz - az;
            double denominator = dx * dx + dz * dz;
            // t is o projected onto segment a→b and clamped to [0, 1]. A segment with squared
            // length of 1e-5 or less is treated as the point a. Example: a (0,0), b (10,0), o
            // (5,0.5) gives t 0.5 and a distance of 0.5, which is under 0.9, so the result is
            // true.
            double t = denominator <= 1e-5 ? 0 : Math.Max(0, Math.Min(1, (((double)ox - ax) * dx + ((double)oz - az) * dz) / denominator));
            double px = ax + t * dx - ox, pz = az + t * dz - oz;
            // The test is strictly less than, so points exactly clearance apart do not overlap.
            return px * px + pz * pz < (double)clearance * clearance;
        }

        public static bool OppositeInBlock(IList<int> route, int from, int direction, int otherCell, int otherNext, Func<int, bool> boundary)
        {
            if (route == null || boundary == null || from < 0 || from >= route.Count || (direction != 1 && direction != -1)) return false;
            int previous = from >= 0 && from < route.Count ? route[from] : -1;
            // Scans the route from the cell after from, in the given direction, until it reaches a
            // boundary cell or the end of the route.
            for (int index = from + direction; index >= 0 && index < route.Count; index += direction)
            {
                int cell = route[index];
                if (cell == otherCell)
                {
                    int through = index + direction;
                    if (otherNext < 0) return !boundary(cell);
                    // With no next cell, the other train conflicts unless its cell is a boundary.
                    // Otherwise it conflicts when it heads back toward us, sits at the route's
                    // end, or leaves the route, so only a train moving the same way along the
                    // route is ignored.
                    return otherNext == previous || through < 0 || through >= route.Count || otherNext != route[through];
                }
                // The other cell is checked before the boundary, so a train standing on the
                // closing boundary cell is still found.
                if (boundary(cell)) return false;
                previous = cell;
            }
            return false;
        }
    }

}
