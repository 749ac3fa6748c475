<spritesheet name="powered-by">
<sprite name="powered-by">
<texture name="textures\set_powered_by.png"><transparent>255,0,255</transparent></texture>
<animation name="base"><frame><x>0</x><y>0</y><w>256</w><h>64</h></frame></animation>
</sprite>
</spritesheet>
