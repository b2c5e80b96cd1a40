#!/usr/bin/env python3
"""Makes the empty module-file templates (Scripts/DB/Config/66_0_0/*.sqlite) from the CREATE TABLE
scripts in Scripts/DB/Create/66_0_0/*.sql: the schema plus the rows an empty file starts with."""
import sqlite3, os, sys, glob
base = sys.argv[1]  # 002_ObsaTraModel/Scripts/DB
version = '66_0_0'
src = os.path.join(base, 'Create', version); dst = os.path.join(base, 'Config', version)
os.makedirs(dst, exist_ok=True)
for sql in sorted(glob.glob(os.path.join(src, '*.sql'))):
    name = os.path.basename(sql)[:-4] + '.sqlite'
    out = os.path.join(dst, name)
    if os.path.exists(out): os.remove(out)
    con = sqlite3.connect(out)
    con.executescript(open(sql, encoding='utf-8').read())
    con.commit(); con.execute('VACUUM'); con.close()
    print(out, os.path.getsize(out))
