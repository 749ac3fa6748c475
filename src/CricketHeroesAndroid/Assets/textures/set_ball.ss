<spritesheet name="ball">
<sprite name="ball">
<texture name="textures\set_ball.png"><transparent>255,0,255</transparent></texture>
<animation name="base"><frame><x>0</x><y>0</y><w>16</w><h>16</h></frame></animation>
<animation name="pink"><frame><x>16</x><y>0</y><w>16</w><h>16</h></frame></animation>
<animation name="white"><frame><x>32</x><y>0</y><w>16</w><h>16</h></frame></animation>
<animation name="rough"><frame><x>0</x><y>16</y><w>16</w><h>16</h></frame><frame><x>16</x><y>16</y><w>16</w><h>16</h></frame><frame><x>32</x><y>16</y><w>16</w><h>16</h></frame><frame><x>48</x><y>16</y><w>16</w><h>16</h></frame></animation>
</sprite>
</spritesheet>
