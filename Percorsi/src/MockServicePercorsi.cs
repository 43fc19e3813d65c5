/*
 * Answers each IServicePercorsi call by building its result from literal values on the spot.
 * PercorsiGet builds its data in a fixed order. It creates the Checkpoint lists, then one Photo
 * list, then eight Path objects that point to those lists, and returns them. The login and refresh
 * methods each create a token from a new GUID. The send method reports success whatever it is
 * given. No method reads a field or needs another method to have run first, so they can be called
 * in any order. Each method is marked async but has no await, so the task it returns has already
 * finished.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Percorsi.Models;
using Percorsi.Models.Common;
using UserPathStateMachineEnum = Percorsi.Models.Common.UserPathStateMachineEnum;
using PathTypeEnum = Percorsi.Models.Common.PathTypeEnum;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Newtonsoft.Json;

namespace Percorsi
{
    /// <summary>
    /// Implements IServicePercorsi entirely in memory. Every call builds and returns new objects,
    /// so results never depend on the network or on earlier calls.
    /// </summary>
    public class MockServicePercorsi : IServicePercorsi
    {
        private string _endpoint = "http://";
        private HttpClient _wc;
        public List<UserPath> Paths { get; set; }

        /// <summary>
        /// Does no setup. Each method builds its result when it is called, so an instance can be
        /// used right away, and two instances return equal data.
        /// </summary>
        public MockServicePercorsi()
        {
        }

        /// <summary>
        /// Builds the catalogue in three steps: it fills the Checkpoint lists with literal
        /// coordinates, makes one Photo list, then creates eight Path objects that reference those
        /// lists. Because the method has no await, all of this runs on the caller's thread before
        /// the task is returned. An exception from a model setter would be stored in the returned
        /// task, not thrown at the call site. The declared result is IEnumerable, but the object
        /// behind it is a List, so a caller that casts it can change its contents.
        /// </summary>
        public async Task<IEnumerable<Models.Path>> PercorsiGet()
        {
            // Ids run 1 to 9 in route order. The first and last checkpoints use Radius 20 and the
            // intermediate ones use 50, a pattern the other nine-entry lists below repeat.
            var percorso1_provaCP = new List<Checkpoint>()
            {
                new Checkpoint
                {
                    // Coordinates are decimal degrees written as double literals. Every latitude
                    // and longitude in this file is positive, so every point lies north of the
                    // equator and east of the Greenwich meridian. Each Checkpoint is its own
                    // object, even where two lists repeat a name and its coordinates. Changing one
                    // entry therefore never changes its twin in another list.
                    Id = 1,
                    Name = "Omegna Municipio",
                    Latitude = 45.87549789686091,
                    Longitude = 8.40909527389124,
                    Radius = 20
                },
                new Checkpoint
                {
                    Id = 2,
                    Name = "Rotonda di Agrano",
                    Latitude = 45.845875022429624,
                    Longitude = 8.411540123308754,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 3,
                    Name = "Sp42 Entrata Armeno",
                    Latitude = 45.82372005385119,
                    Longitude = 8.433776305757874,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 4,
                    Name = "Cheggino Tornante",
                    Latitude = 45.8318087653559,
                    Longitude = 8.43425202534786,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 5,
                    Name = "Santuario Madonna di Luciago",
                    Latitude = 45.84184516220597,
                    Longitude = 8.444046862410204,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 6,
                    Name = "Sp41 Tornante",
                    Latitude = 45.86215691914029,
                    Longitude = 8.465224515472556,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 7,
                    Name = "Sp41 Fontana parcheggio",
                    Latitude = 45.866120117682925,
                    Longitude = 8.454661956650853,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 8,
                    Name = "Bivio strada Borromea",
                    Latitude = 45.874140161526554,
                    Longitude = 8.45833120558828,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 9,
                    Name = "Mottarone cima",
                    Latitude = 45.879813418844954,
                    Longitude = 8.450342473011858,
                    Radius = 20
                }
            };

            // This list, like the other nine-entry lists, keeps Ids 1 to 9 in order, with Radius
            // 20 at both ends and 50 in between.
            var percorso2_voiceCP = new List<Checkpoint>
            {
                new Checkpoint
                {
                    // All nine points fall inside a small box, with latitude from about 45.737 to
                    // 45.752 and longitude from about 8.892 to 8.906. The last point is near the
                    // first. Their latitudes differ by about 0.0003 degrees and their longitudes
                    // by about 0.0046 degrees, so the sequence ends close to where it starts,
                    // unlike the one-way lists that follow.
                    Id = 1,
                    Name = "Venegono casa",
                    Latitude = 45.74527201066539,
                    Longitude = 8.8988159864669,
                    Radius = 20
                },
                new Checkpoint
                {
                    Id = 2,
                    Name = "Carrozzeria Tenti",
                    Latitude = 45.74163093445807,
                    Longitude = 8.895184840021528,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 3,
                    Name = "Municipio Venegono Inferiore",
                    Latitude = 45.73786514141287,
                    Longitude = 8.899593186768982,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 4,
                    Name = "Incrocio via Virgilio",
                    Latitude = 45.7391021047452,
                    Longitude = 8.905275979906548,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 5,
                    Name = "Via Sreccia",
                    Latitude = 45.743604059363264,
                    Longitude = 8.9054716686002,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 6,
                    Name = "San Rocco",
                    Latitude = 45.749019817863825,
                    Longitude = 8.904435002610882,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 7,
                    Name = "Santa Maria",
                    Latitude = 45.7520026427689,
                    Longitude = 8.904475219622242,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 8,
                    Name = "fine via Parini",
                    Latitude = 45.751618001091856,
                    Longitude = 8.892674980254299,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 9,
                    Name = "inizio via Monte Rosa",
                    Latitude = 45.7455496059284,
                    Longitude = 8.894211514697474,
                    Radius = 20
                }
            };

            // Same Id and Radius layout as the lists above: 1 to 9, with 20 at the ends and 50 in
            // the middle.
            var percorso3_venegono = new List<Checkpoint>
            {
            new Checkpoint
            {
                // After Id 1, Id 2 lies slightly south-west and Id 3, at latitude about 45.760, is
                // the northernmost point in the list. From Id 4 onward, every step moves south:
                // 45.736, 45.710, 45.666, 45.652, 45.637 and finally about 45.625 at Id 9. The end
                // point is therefore about 0.12 degrees of latitude south of the start. Over the
                // same span, longitude rises only from about 8.867 to 8.893.
                Id = 1,
                Name = "Venegono casa",
                Latitude = 45.74527201066539,
                Longitude = 8.8988159864669,
                Radius = 20
            },
            new Checkpoint
            {
                Id = 2,
                Name = "Rotonda Aereoporto",
                Latitude = 45.74435731934582,
                Longitude = 8.880558729446648,
                Radius = 50
            },
            new Checkpoint
              {
              Id = 3,
              Name = "Inizio pista ciclabile",
              Latitude = 45.760499928037945,
              Longitude = 8.864399826512539,
              Radius = 50
              },
            new Checkpoint
            {
                Id = 4,
                Name = "Bivio San Pancrazio",
                Latitude = 45.7357663419986,
                Longitude = 8.866843581577513,
                Radius = 50
            },
            new Checkpoint
            {
                Id = 5,
                Name = "Kapuziner Plaz",
                Latitude = 45.709906672754926,
                Longitude = 8.867915204682816,
                Radius = 50
            },
            new Checkpoint
            {
                Id = 6,
                Name = "Approdo dei Calimali", 
                Latitude = 45.66640447480171,
                Longitude = 8.884181403368729,
                Radius = 50
            },
            new Checkpoint
            {
                Id = 7,
                Name = "Incrocio strada Gorla",
                Latitude = 45.652471377521636,
                Longitude = 8.888976283301304,
                Radius = 50
            },
            new Checkpoint
            {
                Id = 8,
                Name = "Incrocio Marnate",
                Latitude = 45.63704381104492,
                Longitude = 8.892122096943808,
                Radius = 50
            },
            new Checkpoint
            {
                Id = 9,
                Name = "Incrocio Autostrada A8",
                Latitude = 45.62530762807995,
                Longitude = 8.893034069649275,
                Radius = 20
            }
            };

            // The first checkpoint repeats the coordinates and name of the first entry in
            // percorso1_provaCP. Other entries follow the same 1 to 9 Id order.
            var percorso7_goLap = new List<Checkpoint>
            {
                new Checkpoint
                {
                    // After the shared start, latitude falls at every step through Id 5, at about
                    // 45.793. Id 6 then rises to about 45.801, and Ids 7 to 9 fall again to about
                    // 45.788. Longitude falls from about 8.409 at Id 1 to its lowest value, near
                    // 8.368, at Id 4. It then stays between about 8.371 and 8.378, so the last
                    // five points are packed into a patch about 0.013 degrees tall.
                    Id = 1,
                    Name = "Omegna Municipio",
                    Latitude = 45.87549789686091,
                    Longitude = 8.40909527389124,
                    Radius = 20
                },
                new Checkpoint
                {
                    Id = 2,
                    Name = "Brolo Circolo Operaio Oberdan",
                    Latitude = 45.85880620059416,
                    Longitude = 8.386586601574294,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 3,
                    Name = "Nonio Provinciale 46",
                    Latitude = 45.84552775025378,
                    Longitude = 8.37737736574482,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 4,
                    Name = "Cesara provinciale 46",
                    Latitude = 45.83441585801552,
                    Longitude = 8.36804430165165,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 5,
                    Name = "Alzo bivio inizio salita",
                    Latitude = 45.792675527003894,
                    Longitude = 8.3775154396034,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 6,
                    Name = "Bivio per Centonara Via G. Frua",
                    Latitude = 45.80094693677222,
                    Longitude = 8.373073057899148,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 7,
                    Name = "Tornante via G. Fra",
                    Latitude = 45.79633688862273,
                    Longitude = 8.372239605480672,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 8,
                    Name = "Hotel Panoramico",
                    Latitude = 45.79373423821764,
                    Longitude = 8.371839103537724,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 9,
                    Name = "Parcheggio Santuario",
                    Latitude = 45.78825003262,
                    Longitude = 8.373461714012791,
                    Radius = 20
                }
            };

            // Starts from the same first checkpoint as percorso2_voiceCP and percorso3_venegono.
            // Radius follows the 20/50/20 layout.
            var percorso9_yamaha30 = new List<Checkpoint>
            {
                new Checkpoint
                {
                    // Latitude rises at every step, from about 45.745 at Id 1 to about 45.836 at
                    // Id 9, so no checkpoint lies south of the one before it. Longitude first
                    // drops to about 8.889 at Id 2, then rises at every later step to about 8.945
                    // at Id 9. The list is therefore a one-way sequence heading north and then
                    // north-east, with no return toward the start.
                    Id = 1,
                    Name = "Venegono casa",
                    Latitude = 45.74527201066539,
                    Longitude = 8.8988159864669,
                    Radius = 20
                },
                new Checkpoint
                {
                    Id = 2,
                    Name = "Passaggio a livello Vedano",
                    Latitude = 45.76435109387177,
                    Longitude = 8.889255776343617,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 3,
                    Name = "Vedano Palestra",
                    Latitude = 45.773077259581896,
                    Longitude = 8.890959831726633,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 4,
                    Name = "Incrocio strada Statale 342",
                    Latitude = 45.786465760074634,
                    Longitude = 8.901984873269498,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 5,
                    Name = "Cimitero Concagno",
                    Latitude = 45.80093916725531,
                    Longitude = 8.915312410930738,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 6,
                    Name = "Rotonda di Albiolo",
                    Latitude = 45.80768167216044,
                    Longitude = 8.934778580885705,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 7,
                    Name = "Rotonda di Valmorea",
                    Latitude = 45.82539341467805,
                    Longitude = 8.93605825218637,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 8,
                    Name = "Chiesa di San Rocco",
                    Latitude = 45.833381634817044,
                    Longitude = 8.93825849417837,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 9,
                    Name = "Bizzarone alta",
                    Latitude = 45.83601782287485,
                    Longitude = 8.945480923466306,
                    Radius = 20
                }
            };

            // Starts from the same first checkpoint as percorso1_provaCP and percorso7_goLap. Ids
            // run 1 to 9.
            var percorso5_wow = new List<Checkpoint>
            {
                new Checkpoint
                {
                    // Latitude falls from about 45.876 at Id 1 to its lowest value, about 45.862,
                    // at Id 5, then climbs back to about 45.873 at Id 9. Longitude falls to its
                    // lowest value, about 8.3635, at Id 7, with a small rise at Id 6 along the
                    // way, and ends at about 8.372. The nine points therefore span only about
                    // 0.014 degrees of latitude and about 0.046 degrees of longitude. The names of
                    // Ids 3 to 6 share one prefix and differ only in a number that goes up by five
                    // each time.
                    Id = 1,
                    Name = "Omegna Municipio",
                    Latitude = 45.87549789686091,
                    Longitude = 8.40909527389124,
                    Radius = 20
                },
                new Checkpoint
                {
                    Id = 2,
                    Name = "Omegna Santa Maria Assunta",
                    Latitude = 45.8723583685358,
                    Longitude = 8.389183590335222,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 3,
                    Name = "SP51 Tornante 4",
                    Latitude = 45.8706537100218,
                    Longitude = 8.383462067894982,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 4,
                    Name = "SP51 Tornante 9",
                    Latitude = 45.86925967924253,
                    Longitude = 8.381006221812612,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 5,
                    Name = "SP51 Tornante 14",
                    Latitude = 45.86168728976267,
                    Longitude = 8.365408504195074,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 6,
                    Name = "SP51 Tornante 19",
                    Latitude = 45.86354945943464,
                    Longitude = 8.367192370075855,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 7,
                    Name = "Cimitero Quarna Sotto",
                    Latitude = 45.865379937770484,
                    Longitude = 8.36350923618238,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 8,
                    Name = "Parcheggio via Roma Quarna",
                    Latitude = 45.871187771601456,
                    Longitude = 8.36529656580197,
                    Radius = 50
                },
                new Checkpoint
                {
                    Id = 9,
                    Name = "Palazzo Comunale Quarna Sopra",
                    Latitude = 45.873070680073795,
                    Longitude = 8.37248424303911,
                    Radius = 20
                }
            };

            // Unlike the other checkpoint lists, all five entries here use the same Radius of 300,
            // and there are five entries rather than nine. Only this list is attached to the
            // returned paths.
            var asola5cp = new List<Checkpoint>
            {
            new Checkpoint
            {
                // These coordinates carry six decimal places, while the other lists carry about
                // fourteen. Ids 1 and 2 share a latitude of about 45.2295 and differ only in
                // longitude, by about 0.0185 degrees. Id 5 lies about 0.07 degrees east of Id 1
                // and farther east than every other point in the list. Every path holds these five
                // entries. Path thresholds are 2 for paths 1 to 4 and 3 for paths 5 to 8, so each
                // path's MinimumCheckPointsToAllowSending is lower than its checkpoint count of 5.
                Id = 1,
                Name = "Casa 2",
                Latitude = 45.229423,
                Longitude = 10.353574,
                Radius = 300
            },
            new Checkpoint
            {
                Id = 2,
                Name = "Intermed 1",
                Latitude = 45.229551,
                Longitude = 10.335065,
                Radius = 300
            },
                new Checkpoint
            {
                Id = 3,
                Name = "Centro Fiesse",
                Latitude = 45.231865,
                Longitude = 10.322296,
                Radius = 300
            },
            new Checkpoint
            {
                Id = 4,
                Name = "Intermed 2",
                Latitude = 45.235875,
                Longitude = 10.324458,
                Radius = 300
            },
            new Checkpoint
            {
                Id = 5,
                Name = "Scuola Asola",
                Latitude = 45.217819,
                Longitude = 10.423304,
                Radius = 300
            }
            };

            // The one photo assigned to the Bici paths. MTB paths never set Photos, so for them it
            // keeps whatever default the model gives it.
            var phots = new List<Photo>{new Photo
            {
                // Url, Name and FileName are three separate literals. None is derived from
                // another, so changing one leaves the other two as they are. This list is created
                // once per call and handed by reference to the first four paths. Adding or
                // removing a photo through one of those paths therefore changes what all four
                // report until the next PercorsiGet call builds a new list.
                Url = "http://24.media.tumblr.com/tumblr_m1lew907mE1qejbiro1_1280.jpg",
                Name = "Photo 21",
                FileName = "tumblr_m1lew907mE1qejbiro1_12802.jpg"
            } };
            // All eight paths share the single asola5cp list instance. Paths 1 to 4 also share the
            // single phots list. A change made to one path's Checkpoints or Photos therefore shows
            // up in every path that holds the same list.
            var paths = new List<Models.Path>{
                new Models.Path
                {
                    // The name spells out the path type, the starting state and the checkpoint
                    // threshold. Each of the two PathTypeEnum values appears here once with each
                    // of the four UserPathStateMachineEnum states, so every type/state pair can be
                    // reached in testing. IdPath runs 1 to 8 without gaps or repeats.
                    Name = "Bici > Percorso 1 > IsNew > 2CP",
                    IdPath = 1, MinimumCheckPointsToAllowSending = 2,
                    OriginalState = UserPathStateMachineEnum.IsNew,
                    PathType = PathTypeEnum.Corsa,
                    YearOfValidity = 2020,
                    AverageSlope = 35,
                    MaximumSlope = 21,
                    Length = 30,
                    Elevation = 30,
                    Checkpoints = asola5cp,
                    ElevationMap = new Photo
                    {
                        Url = "http://www.yellowmaps.com/maps/img/US/elevation/USA-elevation-map-088.jpg",
                        Name = "Photo1",
                        FileName = "Photo1.jpg"
                    },
                    Photos = phots,
                    RapportoConsigliato = "52 x 12"
                },
                new Models.Path
                {
                    Name = "Bici > Percorso 2 > IsCompleted > 2CP",
                    IdPath = 2, MinimumCheckPointsToAllowSending = 2,
                    OriginalState = UserPathStateMachineEnum.IsCompleted,
                    PathType = PathTypeEnum.Corsa,
                    YearOfValidity = 2020,
                    AverageSlope = 35,
                    MaximumSlope = 21,
                    Length = 30,
                    Elevation = 30,
                    Checkpoints = asola5cp,
                    ElevationMap = new Photo
                    {
                        Url = "http://www.yellowmaps.com/maps/img/US/elevation/USA-elevation-map-088.jpg",
                        Name = "Photo1",
                        FileName = "Photo1.jpg"
                    },
                    Photos = phots,
                    RapportoConsigliato = "52 x 12"},
                new Models.Path
                {
                    Name = "Bici > Percorso 3 > IsSent > 2CP",
                    IdPath = 3, MinimumCheckPointsToAllowSending = 2,
                    OriginalState = UserPathStateMachineEnum.IsSent,
                    PathType = PathTypeEnum.Corsa,
                    YearOfValidity = 2020,
                    AverageSlope = 35,
                    MaximumSlope = 21,
                    Length = 30,
                    Elevation = 30,
                    Checkpoints = asola5cp,
                    ElevationMap = new Photo
                    {
                        Url = "http://www.yellowmaps.com/maps/img/US/elevation/USA-elevation-map-088.jpg",
                        Name = "Photo1",
                        FileName = "Photo1.jpg"
                    },
                    Photos = phots,
                    RapportoConsigliato = "52 x 12"
                },
                new Models.Path
                {
                    Name = "Bici > Percorso 4 > IsPartiallyCompleted > 2CP",
                    IdPath = 4, MinimumCheckPointsToAllowSending = 2,
                    OriginalState = UserPathStateMachineEnum.IsPartiallyCompleted,
                    PathType = PathTypeEnum.Corsa,
                    YearOfValidity = 2020,
                    AverageSlope = 35,
                    MaximumSlope = 21,
                    Length = 30,
                    Elevation = 30,
                    Checkpoints = asola5cp,
                    ElevationMap = new Photo
                    {
                        Url = "http://www.yellowmaps.com/maps/img/US/elevation/USA-elevation-map-088.jpg",
                        Name = "Photo1",
                        FileName = "Photo1.jpg"
                    },
                    Photos = phots,
                    RapportoConsigliato = "52 x 12"},
                new Models.Path
                {
                    Name = "MTB > Percorso 5 > IsNew > 3CP",
                    IdPath = 5, MinimumCheckPointsToAllowSending = 3,
                    OriginalState = UserPathStateMachineEnum.IsNew,
                    PathType = PathTypeEnum.MTB,
                    YearOfValidity = 2020,
                    AverageSlope = 35,
                    MaximumSlope = 21,
                    Length = 30,
                    Elevation = 30,
                    Checkpoints = asola5cp,
                    ElevationMap = new Photo
                    {
                        Url = "http://www.yellowmaps.com/maps/img/US/elevation/USA-elevation-map-088.jpg",
                        Name = "Photo2",
                        FileName = "Photo2.jpg"
                    },
                    RapportoConsigliato = "52 x 12"
                },
                new Models.Path
                {
                    Name = "MTB > Percorso 6 > IsCompleted > 3CP",
                    IdPath = 6, MinimumCheckPointsToAllowSending = 3,
                    OriginalState = UserPathStateMachineEnum.IsCompleted,
                    PathType = PathTypeEnum.MTB,
                    YearOfValidity = 2020,
                    AverageSlope = 35,
                    MaximumSlope = 21,
                    Length = 30,
                    Elevation = 30,
                    Checkpoints = asola5cp,
                    ElevationMap = new Photo
                    {
                        Url = "http://www.yellowmaps.com/maps/img/US/elevation/USA-elevation-map-088.jpg",
                        Name = "Photo3",
                        FileName = "Photo3.jpg"
                    },
                    RapportoConsigliato = "52 x 12"},
                new Models.Path
                {
                    Name = "MTB > Percorso 7 > IsSent > 3CP",
                    IdPath = 7, MinimumCheckPointsToAllowSending = 3,
                    OriginalState = UserPathStateMachineEnum.IsSent,
                    PathType = PathTypeEnum.MTB,
                    YearOfValidity = 2020,
                    AverageSlope = 35,
                    MaximumSlope = 21,
                    Length = 30,
                    Elevation = 30,
                    Checkpoints = asola5cp,
                    ElevationMap = new Photo
                    {
                        Url = "http://www.yellowmaps.com/maps/img/US/elevation/USA-elevation-map-088.jpg",
                        Name = "Photo4",
                        FileName = "Photo4.jpg"
                    },
                    RapportoConsigliato = "52 x 12"},
                new Models.Path
                {
                    Name ="MTB > Percorso 8 > IsPartiallyCompleted > 3CP",
                    IdPath = 8, MinimumCheckPointsToAllowSending = 3,
                    OriginalState = UserPathStateMachineEnum.IsPartiallyCompleted,
                    PathType = PathTypeEnum.MTB,
                    YearOfValidity = 2020,
                    AverageSlope = 35,
                    MaximumSlope = 21,
                    Length = 30,
                    Elevation = 30,
                    Checkpoints = asola5cp,
                    ElevationMap = new Photo
                    {
                        Url = "http://www.yellowmaps.com/maps/img/US/elevation/USA-elevation-map-088.jpg",
                        Name = "Photo4",
                        FileName = "Photo4.jpg"
                    },
                    RapportoConsigliato = "52 x 12"}
            };

            // The list is rebuilt on each call, so a caller may add, remove or reorder entries
            // without affecting the next call.
            return paths;
        }

        /// <summary>
        /// Returns the same fixed profile on every call. Its YearOfValidity of 2018 differs from
        /// the 2020 used by every path.
        /// </summary>
        public async Task<UserProfile> UserGetProfile()
        {
            // Builds a new UserProfile object on each call from fixed literals, so two calls
            // return equal values but different instances. Birthdate uses the year, month and day
            // DateTime constructor, so its time of day is midnight and its Kind is Unspecified.
            // Code that converts it to or from UTC will therefore treat it as neither local time
            // nor UTC. MemberSince is stored as a bare integer year, while Birthdate is a full
            // DateTime. Credits is a fixed integer and does not change between calls.
            return new UserProfile
            {
                Name = "Mario Rossi",
                Birthdate = new DateTime(1985, 10, 8),
                Email = "mario.dummy.rossi@@example.com",
                YearOfValidity = 2018,
                Credits = 35,
                MemberSince = 1982,
                PhoneNumber = "+39 123 456789"
            };
        }

        /// <summary>
        /// UserName and Password are not read, so any pair of values yields a token. Expires is
        /// always 30, and LastUpdated is taken from the local clock at the moment of the call.
        /// </summary>
        public async Task<ServiceToken> UserLogin(string UserName, string Password)
        {
            // Guid.NewGuid().ToString() uses the default format: 36 characters of lowercase hex
            // digits split by four hyphens. Two logins therefore return different Token strings,
            // with overwhelming likelihood, so code that compares the old and new tokens will see
            // a change. DateTime.Now gives a value whose Kind is Local. Code that compares
            // LastUpdated with UTC timestamps must convert it first, or the gap will be off by the
            // local offset.
            return new ServiceToken
            { Token = System.Guid.NewGuid().ToString(), Expires = 30, LastUpdated = System.DateTime.Now };
        }

        /// <summary>
        /// Every route is accepted.
        /// </summary>
        public async Task<CommonCommunicationResult> PercorsiSend(UserPath Percorsi)
        {
            // The Percorsi argument is never read. A null, an empty route or a route below its
            // path's checkpoint threshold gets the same success result, and the call never throws.
            // IsError is false and Message is a fixed string. A caller that branches on IsError
            // will therefore always take its success path with this class. Each call returns a new
            // result object, so a caller may change its fields safely.
            return new CommonCommunicationResult { IsError = false, Message = "Percorso inviato", ErrorMessage = "" };
        }

        /// <summary>
        /// Builds a token of the same shape as UserLogin, so a refresh never fails. It also
        /// restarts LastUpdated at the current local time.
        /// </summary>
        public async Task<ServiceToken> TokenRefresh()
        {
            // No earlier token is read or checked, so this works even if UserLogin was never
            // called. It produces a token unrelated to any earlier one. As in UserLogin, the GUID
            // text differs from every earlier token with overwhelming likelihood, and Expires is
            // the same fixed value. LastUpdated is the local time of this call, so a caller that
            // measures token age from LastUpdated starts counting again after each refresh.
            return new ServiceToken
            { Token = System.Guid.NewGuid().ToString(), Expires = 30, LastUpdated = System.DateTime.Now };
        }
    }
}
