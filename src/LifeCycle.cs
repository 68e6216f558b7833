/*
 * Serializable records for freight contracts, goods recovered from failed freight, and transport
 * vehicles. Integer links such as source, destination, vehicle, driver, freightOrder and route
 * entries refer to items by id or index. A value of -1 marks a link that is unset. A vehicle and a
 * freight order can point at each other through freightOrder and vehicle, so code that changes one
 * side has to keep both consistent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    [Serializable]
    public class FreightOrder059
    {
        /// <summary>
        /// Every link field starts at -1 so a new order refers to nothing until it is assigned.
        /// </summary>
        public int id, stage, source = -1, destination = -1, vehicle = -1, carrier = -1, driver = -1;
        public int sourceNode = -1, destinationNode = -1;
        public MarketGood good;
        public float quantity, cargo, escrow, goodsPayment, carriagePayment;
        public float createdAt, expiresAt; public string status = "Awaiting pickup";
    }

    [Serializable]
    public class FreightRecovery059
    {
        public MarketGood good; public float quantity; public int cell; public int owner = -1;
    }

    [Serializable]
    public class TransportVehicle {
        public int id, kind, routeIndex;
        public float x, z, heading, distanceTravelled, wait, retryAt, fuel = 100f, horseFatigue;
        public float flightProgress;
        public int visualVersion062;
        public int visualGeneration062, visualVariant062;
        public float nextDeparture, passengerRevenue, cargoDelivered;
        public int passengerTrips, completedDeliveries;
        public int freightOrder = -1;
        /// <summary>
        /// Kept out of serialization, so this value lives only in memory.
        /// </summary>
        [NonSerialized] public int validatedStopEpoch = -1;
        public int flightTarget = -1, assignedPerson = -1, ownerPerson = -1, ownerHome = -1, direction = 1;
        public int networkVersion = -1; // Invalid older routes revalidate after load.
        public int junction = -1, junctionStep;
        /// <summary>
        /// Lists are created with the object so code can add to them without a null check.
        /// </summary>
        public List<Vector2> junctionPath = new List<Vector2>();
        public bool horseResting, terminalDwellScheduled, flightFuelTracked, flightDiverted, flightEmergency;
        public float flightReserve, diversionRetryAt;
        public bool airborne;
        public float flightStartX, flightStartZ, flightStartY, flightEndY, flightDistance;
        public float stalled;
        public List<int> route = new List<int>(), passengers = new List<int>();
        public string status = "Waiting for a route";
    }
}
