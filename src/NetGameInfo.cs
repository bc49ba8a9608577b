/*
 * Pairs a location string with a game's network endpoint. Both are fixed at construction and
 * exposed through getters only.
 */
using System.Net;

namespace MeteorMadness
{
    public class NetGameInfo
    {
        private IPEndPoint gameEndpoint;
        private string location;

        public string Location
        {
            get { return location; }
        }

        public IPEndPoint GameEndpoint
        {
            get { return gameEndpoint; }
        }
        public NetGameInfo(string location,IPEndPoint gameEndpoint)
        {
            this.location = location;
            this.gameEndpoint = gameEndpoint;
        }
    }
}
