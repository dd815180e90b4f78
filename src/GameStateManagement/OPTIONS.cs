/*
 * Holds the viewer's dance-floor, picture, camera, music-shuffle, axis-inversion, field-of-view
 * and auto-orbit settings, and stores them as a fixed-order binary record in a storage container
 * file. SetDefaults puts every field in a known state through the same property setters that Load
 * uses. Save writes a version number followed by each field. Load reads them back only when the
 * version matches, and deletes a file it cannot read or whose version differs. As a struct, Load
 * and SetDefaults change only the variable they are called on, so calling them on a copy leaves
 * the original untouched.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
#endregion

namespace GameStateManagement
{
#pragma warning disable 108 // new keyword hiding
	struct OPTIONS
	{
        /// <summary>
        /// Save writes this number first, and Load rejects any file whose first int differs. If the
        /// fields or their order in Save change without changing this number, Load would read old
        /// files with the wrong layout.
        /// </summary>
        const int iVersion = 5;

        int _iDanceFloor;
        GLOBALS.PictureMode _PictureMode;
        CameraControlType _cct;
        bool _bShuffleCustomMusic;
        bool _bInvertXAxis, _bInvertYAxis;
        int _iFieldOfView;
        int _iAutoOrbitSpeed;
        AutoOrbitDirection _autoOrbitDirection;

        public int iDanceFloor
        {
            get { return (_iDanceFloor); }
            set { _iDanceFloor = value; }
        }
        public GLOBALS.PictureMode PictureMode
        {
            get { return (_PictureMode); }
            set { _PictureMode = value; }
        }

        public CameraControlType cct
        {
            get { return (_cct); }
            set { _cct = value; }
        }
        public bool bShuffleCustomMusic
        {
            get { return (_bShuffleCustomMusic); }
            set { _bShuffleCustomMusic = value; }
        }


        public bool bInvertXAxis
        {
            get { return _bInvertXAxis; }
            set { _bInvertXAxis = value; }
        }
        public bool bInvertYAxis
        {
            get { return _bInvertYAxis; }
            set { _bInvertYAxis = value; }
        }
        public int iFieldOfView
        {
            get { return (_iFieldOfView); }
            set
            {
                // Out-of-range values throw. Load assigns through this setter, so a stored value
                // outside the range raises inside its try, and the file is then treated as bad and
                // deleted.
                if (value > GLOBALS.iFieldOfViewMax || value < GLOBALS.iFieldOfViewMin)
                    throw new Exception("Invalid iFieldOfView value" + value);
                _iFieldOfView = value;
            }
        }
        public int iAutoOrbitSpeed
        {
            get { return (_iAutoOrbitSpeed); }
            set
            {
                // Out-of-range values throw, and Load handles that the same way as the
                // field-of-view check.
                if (value > GLOBALS.iVolumeThreshholdMax || value < GLOBALS.iVolumeThreshholdMin)
                    throw new Exception("Invalid AutoOrbit speed value" + value);
                _iAutoOrbitSpeed = value;
            }
        }
        public AutoOrbitDirection autoOrbitDirection
        {
            get { return (_autoOrbitDirection); }
            set { _autoOrbitDirection = value; }
        }

        /// <summary>
        /// Assignments go through the validating setters, so 35 and 5 must stay within the GLOBALS
        /// limits or this method throws.
        /// </summary>
        public void SetDefaults()
        {
            iDanceFloor = 0;
            PictureMode = GLOBALS.PictureMode.Default;

            cct = CameraControlType.OrbitManual;
            bShuffleCustomMusic = false;
            bInvertXAxis = false;
            bInvertYAxis = false;
            iFieldOfView = 35;
            iAutoOrbitSpeed = 5;
            autoOrbitDirection = AutoOrbitDirection.Right;
        }

        // Try to save off the data
        public void Save()
        {
            System.IO.FileStream fs = null;
            Microsoft.Xna.Framework.Storage.StorageContainer container = null;
            bool bOpenedOK = true;
            // The helper also returns the container, which is disposed at the end whether or not
            // writing worked.
            string szFullPath = HELPER.GetFullPathFromFilename(GLOBALS.szOptionsFileName, out container);

            try
            {
                // FileMode.Create truncates an existing file, so the old settings are gone once
                // this open succeeds.
                fs = System.IO.File.Open(szFullPath, System.IO.FileMode.Create);
            }
            catch (Exception e)
            {
                bOpenedOK = false;
            }
            if (bOpenedOK)
            {
                try
                {
                    System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs);
                    // The write order must match the read order in Load exactly. Seven ints at
                    // four bytes and three booleans at one byte give a 31-byte file.
                    bw.Write(iVersion);
                    bw.Write(iDanceFloor);
                    bw.Write((int)PictureMode);
                    bw.Write((int)cct);
                    bw.Write(bShuffleCustomMusic);
                    bw.Write(bInvertXAxis);
                    bw.Write(bInvertYAxis);
                    bw.Write(iFieldOfView);
                    bw.Write(iAutoOrbitSpeed);
                    bw.Write((int)autoOrbitDirection);
                    // Closing the writer also closes the underlying stream.
                    bw.Close();
                }
                catch (Exception e)
                {
                    bOpenedOK = false;
                    fs.Close();
                }

            }
            // The container is disposed on every path, after the file has been closed.
            if (null != container)
                container.Dispose();
            
        }
        // Try to load.  If fail, delete file
        public bool Load()
        {
            bool bTrustCurrentFile = true;
            bool bFileAppearsBad = false;
            System.IO.FileStream fs = null;
            Microsoft.Xna.Framework.Storage.StorageContainer container = null;
            bool bLoaded = false;
            string szFullPath = HELPER.GetFullPathFromFilename(GLOBALS.szOptionsFileName, out container);

            // If either the file or the container is missing, nothing is read, the fields keep
            // their current values, and the result is false.
            if (System.IO.File.Exists(szFullPath) && null != container)
            {

                try
                {
                    fs = System.IO.File.Open(szFullPath, System.IO.FileMode.Open);
                }
                catch (Exception e)
                {
                    bTrustCurrentFile = false;
                }
                if (bTrustCurrentFile)
                {
                    System.IO.BinaryReader br = null;
                    try
                    {
                        br = new System.IO.BinaryReader(fs);
                        int iReadVersion = br.ReadInt32();
                        // On a version mismatch no fields are read, and the file is marked for
                        // deletion below.
                        if (iReadVersion != iVersion)
                            bFileAppearsBad = true;
                        else
                        {
                            // Fields are assigned one at a time, so if a later read throws, the
                            // earlier fields already hold the file's values even though Load
                            // returns false.
                            iDanceFloor = br.ReadInt32();
                            PictureMode = (GLOBALS.PictureMode)br.ReadInt32();
                            cct = (CameraControlType)br.ReadInt32();
                            bShuffleCustomMusic = br.ReadBoolean();
                            bInvertXAxis = br.ReadBoolean();
                            bInvertYAxis = br.ReadBoolean();
                            iFieldOfView = br.ReadInt32();
                            iAutoOrbitSpeed = br.ReadInt32();
                            autoOrbitDirection = (AutoOrbitDirection)br.ReadInt32();

                            bLoaded = true;
                        }
                        br.Close();
                    }
                    catch (Exception e)
                    {
                        bFileAppearsBad = true;
                    }
                    finally {
                        if (null != br)
                            br.Close();
                    }
                    // Deleting a bad file lets the next Load fall back cleanly to whatever
                    // defaults the caller set. A failed delete is ignored.
                    if (bFileAppearsBad)
                        try
                        {
                            System.IO.File.Delete(szFullPath);
                        }
                        catch (Exception e) { }
                }

            }
            if (null != container)
                container.Dispose();
            // The result is true only when the version matched and every field was read.
            return (bLoaded);
        }
    }           

#pragma warning restore 108
}
