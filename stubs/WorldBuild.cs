// Stand-in for the game's world-builder SDK: the plug-in's base classes and the game's callbacks.
using System;
using System.Collections.Generic;
using System.IO;
using com.zennedex.common.thread;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.common.util.random;
using com.zennedex.empire.worldbuild.common.classic;

namespace com.zennedex.common.thread
{
    /// <summary>
    /// Takes the progress text that a builder sends to the game.
    /// </summary>
    public interface StringPollerI
    {
        void addMessage(string message);
    }
}

namespace com.zennedex.empire.worldbuild.common.classic
{
    /// <summary>
    /// Takes the finished map: one location per cell, row-major, with the cities and units.
    /// </summary>
    public interface MapCallbackI
    {
        void gotMapAndCities(CMapLocation[] mapLocs, List<TempUnitStruct> cities, List<TempUnitStruct> units,
            StringPollerI distributor);
    }
}

namespace com.zennedex.empire.worldbuild.common.proc
{
    /// <summary>
    /// What the game finds in a world-builder assembly.
    /// </summary>
    public abstract class CWorldBuilderFactory
    {
        public abstract CDLLHints getMapHints();

        public abstract CMapMaker getMapMaker();
    }

    /// <summary>
    /// Appends each line to the log file logpath/logname.
    /// </summary>
    public class CLogger
    {
        private readonly string file_;

        public CLogger(string logpath, string logname)
        {
            file_ = Path.Combine(logpath, logname);
        }

        public void info(string message)
        {
            File.AppendAllText(file_, message + Environment.NewLine);
        }

        public void info(Exception e)
        {
            info(e.ToString());
        }
    }

    /// <summary>
    /// A world builder: the game calls prepare, then build, which runs buildWorld.
    /// </summary>
    public abstract class CMapMaker
    {
        protected CMapUtility mapUtil_;
        protected CMapLocation[] mapLocs_;
        protected List<TempUnitStruct> cities_;
        protected List<TempUnitStruct> units_;
        protected CRandom random_;
        protected CLogger logger_;
        protected StringPollerI distributor_;
        protected MapCallbackI callback_;
        protected WBQueryI unitData_;
        protected CGameMapParameters mparams_;

        public virtual void prepare(int mapWidth, bool horzWrap, int mapHeight, bool vertWrap,
              CDLLHints hints, CGameMapParameters mparams, WBQueryI unitData, StringPollerI distributor,
              MapCallbackI callback, string logpath, string logname, int logLevel)
        {
            mapUtil_ = new CMapUtility(mapWidth, horzWrap, mapHeight, vertWrap);
            mapLocs_ = new CMapLocation[mapWidth * mapHeight];
            for (int i = 0; i < mapLocs_.Length; i++) mapLocs_[i] = new CMapLocation();
            cities_ = new List<TempUnitStruct>();
            units_ = new List<TempUnitStruct>();
            random_ = new CRandom();
            logger_ = new CLogger(logpath, logname);
            distributor_ = distributor;
            callback_ = callback;
            unitData_ = unitData;
            mparams_ = mparams;
        }

        public void build()
        {
            buildWorld();
        }

        protected abstract void buildWorld();
    }
}
