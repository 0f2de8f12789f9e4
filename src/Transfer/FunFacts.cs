/*
 * Picks a random message from a fixed array of light-hearted lines. GetRandomFact uses the shared
 * Global.Random, so how the choices are spread depends on that generator. Facts is a public static
 * field that can be reassigned, and GetRandomFact always reads whatever array Facts holds when it
 * is called.
 */
using System;

namespace Branevan.Transfer
{
    public class FunFacts
    {
        /// <summary>
        /// Random.Next excludes its upper bound, so the index runs from 0 to Length - 1, which is 0
        /// to 34 for the 35 entries here. An empty array gives index 0 and the lookup throws, and a
        /// null Facts throws as well.
        /// </summary>
        public static string GetRandomFact()
        {
            return Facts[Global.Random.Next(0, Facts.Length)];
        }

        /// <summary>
        /// The order of the entries does not matter, since each call picks one uniformly by index.
        /// Adding or removing lines needs no other change, because the range comes from
        /// Facts.Length.
        /// </summary>
        public static string[] Facts = { "Eat an apple",
                                         "Are you sure you have a computer?",
                                         "No pigeons available",
                                         "Switching to supersonic speed",
                                         "Activating super powers",
                                         "Searching for true love",
                                         "Spider-Man isn't at home, please wait",
                                         "I have to pee",
                                         "Stretch your back",
                                         "Watering flowers",
                                         "Think again",
                                         "Look around",
                                         "Can't calculate. Could you help me?",
                                         "How is the weather today?",
                                         "Did you see the penguin?",
                                         "Searching for your mouse",
                                         "No superhero available at the moment",
                                         "James Bond is busy, wait",
                                         "Waiting for Superman",
                                         "Have a coffee",
                                         "Cat is messing with computer",
                                         "Connecting invisible cable",
                                         "I like your style",
                                         "I'm sleepy. Can we do it tomorrow?",
                                         "I'm hungry, could you wait a bit",
                                         "There's no computer in the closet",
                                         "I came. I saw. I Fyleted!",
                                         "I'm on fire. Help me",
                                         "Revealing the mystery of life",
                                         "Where's Bill?",
                                         "Who is George?",
                                         "Keep your fingers crossed",
                                         "I (your PC) love you!",
                                         "Don't go away",
                                         "We come in peace"
                                       };
    }
}
