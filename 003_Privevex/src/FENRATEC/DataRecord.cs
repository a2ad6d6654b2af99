namespace FENRATEC
{
    using System.IO;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Thirteen sections read strictly in declaration order from one reader; each constructor
    /// consumes its own bytes and leaves the reader at the next one, so reordering any block
    /// misaligns everything after it.
    /// </summary>
    internal struct DataRecord
    {
        public LOHCKBPDCNJNOPNIJFOFAIODKGABNNLLOOOL[] Section1;
        public LHFALHBICPNFBHIJDNNCJOGPMNEHOAMHAMLH[] Section2;
        public BNKHJIMDNHDPJOKPAJPHIMHFGLNDBOPPGGFP[] Section3;
        public HNAAKOHDEPBHNOEHOFJKLALIEIPGPKHEFIKG[] Section4;
        public LKPLFDBBFDCIEBBKFCIENMKOBBPLIIPFOHII[] Section5;
        public LDJNLHLNIKFKDLADLLJABEPBECNJIPCOGJHO[] Section6;
        public KEMGHFBDPBJDCENIJMFLCKOJCLCPCOBHMJEL[] Section7;
        public HBPKLKFEKEPBCKIEPMNHPLCJDJCOKBDBHNDP[] Section8;
        public FAAEKGAJGBNEBJAPPCIILOHNFAECJHHPFHND[] Section9;
        public KDIPIJNNFEGGAKLPEMNBEBHHANLMCPGAIJNH[] Section10;
        public EMGCLIDLBGJPGNADOBJNNPAGKGODLAIOCKJN[] Section11;
        public EELDPFADPCENCAGHLOCEOGGAFLPNACGBDOMB[] Section12;
        public EntryRecord[] Section13;

        /// <summary>
        /// Every group size is fixed: 6, 6, 6, 1, 1, 2, 2, 2, 2, 12, 12, 12, 12. Changing a count
        /// changes the record layout and must match the stored format.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal DataRecord(BinaryReader reader)
        {
            InvokeRuntimeHook();

            // A buffer too short for any entry throws EndOfStreamException from the reader,
            // leaving this struct partly filled and discarded by the caller.
            this.Section1 = new LOHCKBPDCNJNOPNIJFOFAIODKGABNNLLOOOL[6];
            for (int i = 0; i < 6; i++)
            {
                this.Section1[i] = new LOHCKBPDCNJNOPNIJFOFAIODKGABNNLLOOOL(reader);
            }

            this.Section2 = new LHFALHBICPNFBHIJDNNCJOGPMNEHOAMHAMLH[6];
            for (int i = 0; i < 6; i++)
            {
                this.Section2[i] = new LHFALHBICPNFBHIJDNNCJOGPMNEHOAMHAMLH(reader);
            }

            this.Section3 = new BNKHJIMDNHDPJOKPAJPHIMHFGLNDBOPPGGFP[6];
            for (int i = 0; i < 6; i++)
            {
                this.Section3[i] = new BNKHJIMDNHDPJOKPAJPHIMHFGLNDBOPPGGFP(reader);
            }

            // Single-entry sections are still arrays so all sections share the same indexed shape.
            this.Section4 = new HNAAKOHDEPBHNOEHOFJKLALIEIPGPKHEFIKG[1];
            this.Section4[0] = new HNAAKOHDEPBHNOEHOFJKLALIEIPGPKHEFIKG(reader);

            this.Section5 = new LKPLFDBBFDCIEBBKFCIENMKOBBPLIIPFOHII[1];
            this.Section5[0] = new LKPLFDBBFDCIEBBKFCIENMKOBBPLIIPFOHII(reader);

            this.Section6 = new LDJNLHLNIKFKDLADLLJABEPBECNJIPCOGJHO[2];
            for (int i = 0; i < 2; i++)
            {
                this.Section6[i] = new LDJNLHLNIKFKDLADLLJABEPBECNJIPCOGJHO(reader);
            }

            this.Section7 = new KEMGHFBDPBJDCENIJMFLCKOJCLCPCOBHMJEL[2];
            for (int i = 0; i < 2; i++)
            {
                this.Section7[i] = new KEMGHFBDPBJDCENIJMFLCKOJCLCPCOBHMJEL(reader);
            }

            this.Section8 = new HBPKLKFEKEPBCKIEPMNHPLCJDJCOKBDBHNDP[2];
            for (int i = 0; i < 2; i++)
            {
                this.Section8[i] = new HBPKLKFEKEPBCKIEPMNHPLCJDJCOKBDBHNDP(reader);
            }

            this.Section9 = new FAAEKGAJGBNEBJAPPCIILOHNFAECJHHPFHND[2];
            for (int i = 0; i < 2; i++)
            {
                this.Section9[i] = new FAAEKGAJGBNEBJAPPCIILOHNFAECJHHPFHND(reader);
            }

            this.Section10 = new KDIPIJNNFEGGAKLPEMNBEBHHANLMCPGAIJNH[12];
            for (int i = 0; i < 12; i++)
            {
                this.Section10[i] = new KDIPIJNNFEGGAKLPEMNBEBHHANLMCPGAIJNH(reader);
            }

            this.Section11 = new EMGCLIDLBGJPGNADOBJNNPAGKGODLAIOCKJN[12];
            for (int i = 0; i < 12; i++)
            {
                this.Section11[i] = new EMGCLIDLBGJPGNADOBJNNPAGKGODLAIOCKJN(reader);
            }

            this.Section12 = new EELDPFADPCENCAGHLOCEOGGAFLPNACGBDOMB[12];
            for (int i = 0; i < 12; i++)
            {
                this.Section12[i] = new EELDPFADPCENCAGHLOCEOGGAFLPNACGBDOMB(reader);
            }

            // Twelve entry records, each one header plus one item, end the record; trailing bytes
            // after them are ignored.
            this.Section13 = new EntryRecord[12];
            for (int i = 0; i < 12; i++)
            {
                this.Section13[i] = new EntryRecord(reader);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InvokeRuntimeHook()
        {
            LKMJCALAIHLDFAKKONKPOLKMCJLNPEMAFFIC.ENHFBPMCIEDGKKINDENIMFGMOAAEPHHNOPAJ.FCKCFAJDJEMKBNGNGMHEIMKLKAABJMJCGFPC();
        }
    }
}
